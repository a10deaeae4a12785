/*
 * Loads the shared map and coordinate-system registries once per process. Under a lock it reads
 * the planpara resource into ZenbetecMapRepository, then the SRID resource into EPSGRepository,
 * and then adds two WGS84 maps under EPSG key 0 if the resources did not define them. A failure in
 * either reader is wrapped in a CoordTrafoException whose code names that resource, and the
 * initialized flag stays unset.
 */
using System;
using System.Text;
using ProjNet.IO.CoordinateSystems;
using ProjNet.CoordinateSystems;
using Zenbetec.CoordTrafo.Exception;
using Zenbetec.CoordTrafo.Map;
using Zenbetec.CoordTrafo.SRID;
namespace Zenbetec.CoordTrafo
    {
    /// <summary>
    /// note: should only be used by CoordTrafo
    /// </summary>
    public class Basics
        {
        /// <summary>
        /// Plain WGS84 map: offsets 0 and scale 1, so its internal coordinates are ProjNet's values
        /// unchanged.
        /// </summary>
        public const
            string WGS_84_NAME = "WGS84";

        /// <summary>
        /// WGS84 map in milliseconds of arc: scale 3600 * 1000 makes one degree 3,600,000 internal
        /// units.
        /// </summary>
        public const
            string WGS_84_MSEC_NAME = "WGS84-MSEC";


        #region Initialisation

        /// <summary>
        /// Becomes true only after both resources are read and both WGS84 maps exist; guarded by
        /// s_initLock.
        /// </summary>
        private static bool s_initialized = false;
        private static Object s_initLock = new Object();

        /// <summary>
	    /// read all required available sources
	    /// </summary>
	    /// 
        internal static void Initialize(params StringBuilder[] loggingProtocol)
            {
            // Unlocked fast path; the flag is checked again under the lock so that only one thread
            // loads the resources.
            if (s_initialized)
                {
                return;
                }

            lock (s_initLock)
                {
                if (!s_initialized)
                    {
                    // read planpara resource
                    try
                        {
                        PlanparaReader planparaReader = new PlanparaReader();
                        planparaReader.ReadPlanpara(loggingProtocol);
		                }
	                catch (System.Exception exc)
		                {
                        // Any failure while reading planpara is reported with the
                        // READ_PLANPARA_ERROR code, with the original exception kept as the inner
                        // exception.
                        throw new CoordTrafoException(CoordTrafoException.ExceptionCodeType.READ_PLANPARA_ERROR, exc);
		                }

                    // read srid resource
                    try
                        {
                        SRIDReader sridReader = new SRIDReader();
                        sridReader.ReadSRID(loggingProtocol);
                        }
                    catch (System.Exception exc)
                        {
                        throw new CoordTrafoException(CoordTrafoException.ExceptionCodeType.READ_SRIDS_ERROR, exc);
                        }

                    // Both WGS84 maps use EPSG key 0, and EPSGRepository.AddCoordSystem throws on
                    // a duplicate key, so this records whether key 0 was added in this pass.
                    bool hasBeenAdded = false;

                    if (!ZenbetecMapRepository.TryGetMapByName(WGS_84_NAME, out ZenbetecMap map))
                        {
                        EPSGRepository.AddCoordSystem(0, GeographicCoordinateSystem.WGS84);
                        ZenbetecMapRepository.AddMap(new ZenbetecMap(WGS_84_NAME, 0, 0, 0, 1, 1));
                        hasBeenAdded = true;
                        }
                   
                    if (!ZenbetecMapRepository.TryGetMapByName(WGS_84_MSEC_NAME, out map))
                        {
                        // Reached when the plain WGS84 map came from the resource, so key 0 has
                        // not been added here yet.
                        if (!hasBeenAdded)
                            {
                            EPSGRepository.AddCoordSystem(0, GeographicCoordinateSystem.WGS84); // not loaded from any file 
                            }
                        // Example: 47.5 degrees becomes 47.5 * 3,600,000 = 171,000,000 on output,
                        // and input is divided by the same factor.
                        ZenbetecMapRepository.AddMap(new ZenbetecMap(WGS_84_MSEC_NAME, 0, 0, 0, 3600 * 1000, 3600 * 1000));
                        }

                    // Set last, so an exception thrown above leaves the flag false.
                    s_initialized = true;
                    }
                }
            }

        #endregion

        #region IsInitialized

        /// <summary>
        /// Reads under the same lock that Initialize holds while loading, so a caller never sees
        /// the flag during a load in progress.
        /// </summary>
        internal static bool IsInitialized()
            {
            lock (s_initLock)
                {
                return s_initialized;
                }
            }

        #endregion
        }
    }
