using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Xunit;
using Zenbetec.CoordTrafo.Exception;

namespace Zenbetec.CoordTrafo.Tests
    {
    /// <summary>
    /// The jobs of CoordTrafo.Instance and the rules they rest on. One class, so that the tests
    /// run one after another and the shared instance's last error belongs to the test that set it.
    /// Reference figures are PROJ's cs2cs with the parameters of the shipped resources.
    /// </summary>
    public class CoordTrafoTests
        {
        private const double METRES = 0.05;
        private const double DEGREES = 1e-6;

        // WGS84 lon 10, lat 50, and the same point in DIVA4 (GK zone 4 less the map's offsets)
        private static readonly double[] s_wgs84 = { 10, 50 };
        private static readonly double[] s_diva4 = { 356719.43, 542321.56 };

        /// <summary>
        /// The resources are read on first use, here under a culture whose minus sign is not '-'.
        /// </summary>
        static CoordTrafoTests()
            {
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("fa-IR");
            }

        private static void AssertPoint(double[] expected, double[] actual, double tolerance)
            {
            Assert.Equal(expected[0], actual[0], tolerance);
            Assert.Equal(expected[1], actual[1], tolerance);
            }

        #region jobs

        [Fact]
        public void Instance_ReadsBothResources_AndListsAllMapsUpperCased()
            {
            List<string> maps = CoordTrafo.Instance.GetAllAvailableMaps();
            maps.Sort();

            Assert.Equal(new[] { "DIVA4", "MET3V2", "MET4-MSEC", "WGS84", "WGS84-MSEC" }, maps);
            }

        [Fact]
        public void Transform_FromWgs84_GivesTheReferenceFigures()
            {
            Assert.True(CoordTrafo.Instance.Transform(s_wgs84, "DIVA4", out double[] point));

            AssertPoint(s_diva4, point, METRES);
            }

        [Fact]
        public void TransformList_GivesWhatSinglePointsGive()
            {
            List<double[]> wgs84 = new List<double[]> { s_wgs84, new double[] { 8.5, 49.2 } };

            Assert.True(CoordTrafo.Instance.TransformList(wgs84, "DIVA4", out List<double[]> diva4));
            Assert.True(CoordTrafo.Instance.TransformList("DIVA4", diva4, "MET4-MSEC", out List<double[]> met4));
            Assert.True(CoordTrafo.Instance.TransformList("DIVA4", diva4, out List<double[]> back));

            Assert.Equal(2, diva4.Count);
            for (int i = 0; i < wgs84.Count; i++)
                {
                Assert.True(CoordTrafo.Instance.Transform(wgs84[i], "DIVA4", out double[] point));
                AssertPoint(point, diva4[i], 1e-6);
                Assert.True(CoordTrafo.Instance.Transform("DIVA4", diva4[i], "MET4-MSEC", out point));
                AssertPoint(point, met4[i], 1e-6);
                AssertPoint(wgs84[i], back[i], DEGREES);
                }
            }

        [Fact]
        public void FailedCall_ReportsMessageAndCode_UntilAGoodCall()
            {
            Assert.False(CoordTrafo.Instance.Transform("NOWHERE", s_diva4, "DIVA4", out double[] point));
            Assert.False(CoordTrafo.Instance.LastOperationSuccess(out string message));
            Assert.Equal("zenbetec map NOWHERE unknown", message);
            Assert.Equal(CoordTrafoException.ExceptionCodeType.ZENBETEC_MAP_NOT_FOUND, CoordTrafo.Instance.GetLastError().Code);

            Assert.False(CoordTrafo.Instance.TransformList(new List<double[]> { s_wgs84 }, "ELSEWHERE", out List<double[]> list));
            Assert.False(CoordTrafo.Instance.LastOperationSuccess(out message));
            Assert.Equal("zenbetec map ELSEWHERE unknown", message);

            Assert.True(CoordTrafo.Instance.Transform(s_wgs84, "DIVA4", out point));
            Assert.True(CoordTrafo.Instance.LastOperationSuccess(out message));
            Assert.Null(message);
            }

        [Fact]
        public void Transform_WritesEachStepToTheProtocol()
            {
            StringBuilder protocol = new StringBuilder();

            CoordTrafo.Instance.Transform(s_wgs84, "DIVA4", out double[] point, protocol);
            CoordTrafo.Instance.Transform("NOWHERE", s_diva4, out point, protocol);

            string text = protocol.ToString();
            Assert.Contains("coord trafo initialized, using SRIDs 0 -> 31468", text);
            Assert.Contains("successfully completed", text);
            Assert.Contains("exception during transformation: zenbetec map NOWHERE unknown", text);
            }

        #endregion

        #region rules

        [Fact]
        public void Transform_AppliesOffsetsAndScales_OnTheWayInAndOut()
            {
            double[] point;

            // offsets on the way in
            Assert.True(CoordTrafo.Instance.Transform("DIVA4", s_diva4, out point));
            AssertPoint(s_wgs84, point, DEGREES);

            // between two projected maps, named in other case
            Assert.True(CoordTrafo.Instance.Transform("met3v2", new double[] { 3463636.11, 5451549.99 }, "diva4", out point));
            AssertPoint(new double[] { 245055.27, 457326.60 }, point, METRES);

            // scales on the way out, and the planpara scales of MET4-MSEC (DHDN) on the way in
            Assert.True(CoordTrafo.Instance.Transform(s_wgs84, "WGS84-MSEC", out point));
            AssertPoint(new double[] { 36000000, 180000000 }, point, 1e-3);
            Assert.True(CoordTrafo.Instance.Transform("MET4-MSEC", new double[] { 36004270.67, 180004114.31 }, "DIVA4", out point));
            AssertPoint(s_diva4, point, METRES);
            }

        #endregion
        }
    }
