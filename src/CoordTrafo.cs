using System;
using System.Collections.Generic;
using System.Text;
using Zenbetec.CoordTrafo.SRID;
using Zenbetec.CoordTrafo.Map;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using Zenbetec.CoordTrafo.Exception;

namespace Zenbetec.CoordTrafo
    {
    /// <summary>
    /// Single shared entry point; the lazy Instance getter is locked, so threads racing on first
    /// use get the same instance.
    /// </summary>
    public class CoordTrafo
        {
        private static CoordTrafo _instance;
        private static Object s_instanceLock = new Object();
        public static CoordTrafo Instance
            {
            get
                {
                lock (s_instanceLock)
                    {
                    if (_instance == null)
                        {
                        _instance = new CoordTrafo();
                        }
                    return _instance;
                    }
                }
            }

        // returned after transform methods (see LastOperationSuccess)
        private Boolean m_lastOperationSuccess = true;
        // returned by GetLastError
        private CoordTrafoException m_lastError;

        // sync object for transform methods
        private Object m_operationSyncLock = new Object();


        /// <summary>
        /// constructor, basics are set
        /// </summary>
        /// <param name="loggingProtocol"></param>
        private CoordTrafo(params StringBuilder[] loggingProtocol)
            {
            // Initialization failures are caught here and kept as the last error instead of
            // escaping the constructor.
            try
                {
                Basics.Initialize(loggingProtocol);
                }
            catch (CoordTrafoException exc)
                {
                Protocol.Append("exception: " + exc.Message, loggingProtocol);
                m_lastError = exc;
                m_lastOperationSuccess = false;
                }
            catch (System.Exception exc)
                {
                Protocol.Append("exception initializing coord trafo: " + exc.Message, loggingProtocol);
                m_lastError = new CoordTrafoException(CoordTrafoException.ExceptionCodeType.COORD_SYSTEM_NOT_FOUND, exc);
                m_lastOperationSuccess = false;
                }
            }


        // ############################################################################

        #region transforming 

        /// <summary>
        /// Transforms the coordinate of the given ZENBETEC-domain from-system to the given ZENBETEC-domain to-system.
        /// Note, that the map offsets of the planpara resource are to be specified (after division by the given scale factors) in the coordinate system of the respective from-system and to-system.
        /// 
        /// The values 'GKOffsetX', 'GKOffsetY', 'GKMasstabX', 'GKMasstabY' of the planpara resource are used to adjust the input and the result to the given ZENBETEC domain system's internal coordinate system.
        /// 
        /// </summary>
        /// <param name="inputSystem">ZENBETEC domain from system, e.g. "DIVA4", "MET4-MSEC"</param>
        /// <param name="inputPoint">x, y in ZENBETEC domain system's internal coordinate system</param>
        /// <param name="outputSystem">ZENBETEC domain to system e.g. "MET3v2", "WGS84"</param>
        /// <param name="outputPoint">transformation result in ZENBETEC domain system's internal coordinate system</param>
        /// <param name="loggingProtocol">
        /// any non-critical problems are documented within loggingProtocol (but added to in case there are any) 
        /// </param>
        /// <returns>true if transformation has been successful, false otherwise</returns>
        public bool Transform(string inputSystem, double[] inputPoint, string outputSystem, out double[] outputPoint, params StringBuilder[] loggingProtocol)
	        {
            // One lock per instance keeps the success flag and last error matched to the same
            // call.
            lock (m_operationSyncLock)
                {
                // Cleared first, so any early exit leaves the call reported as failed.
                m_lastOperationSuccess = false;

                // init output coords
                outputPoint = new double[2];

                try
                    {
                    TrafoParameter trafoParameter = new TrafoParameter();
                    trafoParameter.Initialize(inputSystem, outputSystem, loggingProtocol);

                    long time1 = DateTime.Now.Ticks;

                    // convert input coords from ZENBETEC systems' ineternal coordinate system into ProjNet default input coords
                    outputPoint[0] = (inputPoint[0] + trafoParameter.FromMap.OffsetX) / trafoParameter.FromMap.ScaleX;
                    // X adds its offset but Y subtracts it, and the output step below mirrors this
                    // with the opposite signs; both pairs must change together.
                    outputPoint[1] = (inputPoint[1] - trafoParameter.FromMap.OffsetY) / trafoParameter.FromMap.ScaleY;

                    // transformation
                    CoordinateTransformationFactory ctFac = new CoordinateTransformationFactory();
                    // Built on every call from the two systems resolved by name.
                    ICoordinateTransformation trans = ctFac.CreateFromCoordinateSystems(trafoParameter.FromSystem, trafoParameter.ToSystem);
                    // Replaces the array, so only the first two entries are used and written back.
                    outputPoint = trans.MathTransform.Transform(outputPoint);

                    // convert output coords' from ProjNet default input coords into ZENBETEC systems' ineternal coordinate system
                    outputPoint[0] = outputPoint[0] * trafoParameter.ToMap.ScaleX - trafoParameter.ToMap.OffsetX;
                    // Inverse of the input step: with offset 0 and scale 3600000, 12.5 degrees
                    // becomes 45,000,000.
                    outputPoint[1] = outputPoint[1] * trafoParameter.ToMap.ScaleY + trafoParameter.ToMap.OffsetY;

                    long time2 = DateTime.Now.Ticks;

                    // Protocol.Append checks this too; the check here avoids formatting the
                    // message when no log is passed.
                    if (loggingProtocol != null && loggingProtocol.Length > 0)
                        {
                        // log to protocol
                        Protocol.Append(string.Format("transformation {0} {1} -> {2} {3} successfully completed, needed {4} msec", inputPoint[0], inputPoint[1], outputPoint[0], outputPoint[1], (time2 - time1) / TimeSpan.TicksPerMillisecond), loggingProtocol);
                        }
                    }
                catch (CoordTrafoException exc)
                    {
                    // m_lastOperationSuccess stays false from the start of the call.
                    Protocol.Append("exception during transformation: " + exc.Message, loggingProtocol);
                    m_lastError = exc;
                    return false;
                    }
                catch (System.Exception exc)
                    {
                    Protocol.Append("exception during transformation: " + exc.Message, loggingProtocol);
                    // Any other failure, such as a short input array or a null name, is reported
                    // with this code.
                    m_lastError = new CoordTrafoException(CoordTrafoException.ExceptionCodeType.COORD_SYSTEM_NOT_FOUND, exc);
                    return false;
                    }

                m_lastOperationSuccess = true;
                return true;
                }
            }

        /// <summary>
        /// transforms from the ZENBETEC input system to WGS84
        /// </summary>
        /// <param name="inputSystem"></param>
        /// <param name="inputPoint"></param>
        /// <param name="outputPoint"></param>
        /// <param name="loggingProtocol"></param>
        /// <returns>true if ok</returns>
        public bool Transform(string inputSystem, double[] inputPoint, out double[] outputPoint, params StringBuilder[] loggingProtocol)
            {
            // Output system is the plain degree WGS84 map.
            return Transform(inputSystem, inputPoint, Basics.WGS_84_NAME, out outputPoint, loggingProtocol);
            }

        /// <summary>
        /// transforms from WGS84 to the ZENBETEC domain output system
        /// </summary>
        /// <param name="inputPoint"></param>
        /// <param name="outputSystem"></param>
        /// <param name="outputPoint"></param>
        /// <param name="loggingProtocol"></param>
        /// <returns></returns>
        public bool Transform(double[] inputPoint, string outputSystem, out double[] outputPoint, params StringBuilder[] loggingProtocol)
            {
            // Input is taken as plain WGS84 degrees.
            return Transform(Basics.WGS_84_NAME, inputPoint, outputSystem, out outputPoint, loggingProtocol);
            }

        /// <summary>
	    /// transforms the coordinate of the given ZENBETEC-domain from-system to the given ZENBETEC-domain to-system.
	    /// The values stored in the planpara resource with the keywords "GKOffsetX", "GKOffsetY", "GKMasstabX" and "GKMasstabY" 
	    /// are used to adjust the input and the result to the given ZENBETEC domain systems' coordinate systems.
	    /// </summary>
	    /// <param name="inputSystem"></param>
	    /// <param name="inputList">input List, i.e. lat/lon</param>
	    /// <param name="outputSystem"></param>
	    /// <param name="outputList">result list in output system's internal coordinate system</param>
	    /// <param name="loggingProtocol"></param>
	    /// <returns>true if ok</returns>
        public bool TransformList(string inputSystem, List<double[]> inputList, string outputSystem, out List<double[]> outputList, params StringBuilder[] loggingProtocol)
            {
            // Same lock and success-flag handling as the single point Transform.
            lock (m_operationSyncLock)
                {
                m_lastOperationSuccess = false;

                // init output list
                outputList = new List<double[]>();

                try
                    {
                    TrafoParameter trafoParameter = new TrafoParameter();
                    trafoParameter.Initialize(inputSystem, outputSystem, loggingProtocol);

                    long time1 = DateTime.Now.Ticks;

                    // conversion from zenbetec systemCode, convert input coords' ineternal coordinate system into ProjNet default input coords
                    foreach (double[] inputPoint in inputList)
                        {
                        // Each point gets a new array, so input arrays are never changed; only the
                        // first two values of each are read.
                        double[] outputPoint = new double[2];
                        outputPoint[0] = (inputPoint[0] + trafoParameter.FromMap.OffsetX) / trafoParameter.FromMap.ScaleX;
                        outputPoint[1] = (inputPoint[1] - trafoParameter.FromMap.OffsetY) / trafoParameter.FromMap.ScaleY;
                        outputList.Add(outputPoint);
                        }

                    CoordinateTransformationFactory ctFac = new CoordinateTransformationFactory();
                    ICoordinateTransformation trans = ctFac.CreateFromCoordinateSystems(trafoParameter.FromSystem, trafoParameter.ToSystem);
                    // The result list replaces the prepared list; its entries are then rescaled in
                    // place.
                    outputList = new List<double[]>(trans.MathTransform.TransformList(outputList));

                    // convert output coords from ProjNet default input coords into ineternal coordinate system
                    for (int i = 0; i < outputList.Count; i++)
                        {
                        // Same inverse scaling and offset signs as the single point Transform.
                        outputList[i][0] = outputList[i][0] * trafoParameter.ToMap.ScaleX - trafoParameter.ToMap.OffsetX;
                        outputList[i][1] = outputList[i][1] * trafoParameter.ToMap.ScaleY + trafoParameter.ToMap.OffsetY;
                        }

                    long time2 = DateTime.Now.Ticks;

                    if (loggingProtocol != null && loggingProtocol.Length > 0)
                        {
                        // log to protocol
                        Protocol.Append(string.Format("transformation of {0} points successfully completed, needed {1} msec", outputList.Count, (time2 - time1) / TimeSpan.TicksPerMillisecond), loggingProtocol);
                        }
                    }
                catch (CoordTrafoException exc)
                    {
                    Protocol.Append("exception during transformation: " + exc.Message, loggingProtocol);
                    m_lastError = exc;
                    return false;
                    }
                catch (System.Exception exc)
                    {
                    Protocol.Append("exception during transformation: " + exc.Message, loggingProtocol);
                    m_lastError = new CoordTrafoException(CoordTrafoException.ExceptionCodeType.COORD_SYSTEM_NOT_FOUND, exc);
                    return false;
                    }

                m_lastOperationSuccess = true;
                return true;
                }
            }


        /// <summary>
        /// Converts the list into plain WGS84 degrees.
        /// </summary>
        public bool TransformList(string inputSystem, List<double[]> inputList, out List<double[]> outputList, params StringBuilder[] loggingProtocol)
            {
            return TransformList(inputSystem, inputList, Basics.WGS_84_NAME, out outputList, loggingProtocol);
            }

        /// <summary>
        /// Reads the list as plain WGS84 degrees.
        /// </summary>
        public bool TransformList(List<double[]> inputList, string outputSystem, out List<double[]> outputList, params StringBuilder[] loggingProtocol)
            {
            return TransformList(Basics.WGS_84_NAME, inputList, outputSystem, out outputList, loggingProtocol);
            }



        #endregion

        #region  utilities

        /// <summary>
        /// Names come back upper-cased, as they are stored.
        /// </summary>
        public List<string> GetAllAvailableMaps()
            {
            return ZenbetecMapRepository.GetAllAvailableMaps();
            }

        /// <summary>
        /// returns a CoordTrafoException instance with the code set
        /// </summary>
        /// <returns></returns>
        public CoordTrafoException GetLastError()
            {
            // Not cleared on success, so it may hold an error from an earlier call.
            return m_lastError;
            }

        /// <summary>
        /// clients should call this method directly after calling a transform method, also in an extra thread, if needed
        /// </summary>
        /// <param name="errorMessage">error message if false is returned, null otherwise</param>
        /// <returns>true if last operation successful, false otherwise</returns>
        public bool LastOperationSuccess(out string errorMessage)
            {
            lock (m_operationSyncLock)
                {
                // Reads under the transform lock, so it never sees a half-finished call's state.
                if (m_lastOperationSuccess)
                    {
                    errorMessage = null;
                    return true;
                    }

                // Reached when failure was set but no error object was stored.
                if (m_lastError == null)
                    {
                    errorMessage = "NO MESSAGE";
                    }
                else
                    {
                    errorMessage = m_lastError.Message;
                    }
                return false;
                }
            }


        #endregion

        }



    #region internal transformation parameters class


    /// <summary>
    /// Resolves the two map names and their coordinate systems for a single transformation.
    /// </summary>
    class TrafoParameter
        {
        private ZenbetecMap m_fromMap;
        private ZenbetecMap m_toMap;

        private CoordinateSystem m_fromSystem;
        private CoordinateSystem m_toSystem;

        internal ZenbetecMap FromMap
            {
            get { return m_fromMap; }
            }

        internal ZenbetecMap ToMap
            {
            get { return m_toMap; }
            }

        internal CoordinateSystem FromSystem
            {
            get { return m_fromSystem; }
            }

        internal CoordinateSystem ToSystem
            {
            get { return m_toSystem; }
            }

        /// <summary>
        /// intern
        /// </summary>
        /// <param name="inputSystem"></param>
        /// <param name="outputSystem"></param>
        internal void Initialize(string inputSystem, string outputSystem, params StringBuilder[] loggingProtocol)
            {
            // Set only when Basics.Initialize completed; a constructor that caught an init error
            // leaves this false.
            if (!Basics.IsInitialized())
                {
                // programming error, no client error
                throw new CoordTrafoException(CoordTrafoException.ExceptionCodeType.INITILISATION_EXCEPTION, "basics not initialized");
                }

            // Map names are matched ignoring case.
            if (!ZenbetecMapRepository.TryGetMapByName(inputSystem, out m_fromMap))
                {
                // code error
                throw new CoordTrafoException(CoordTrafoException.ExceptionCodeType.ZENBETEC_MAP_NOT_FOUND, "zenbetec map " + inputSystem + " unknown");
                }

            // A map may name an EPSG code that the srid resource lacks.
            if (!EPSGRepository.TryGetCoordSystemByEpsg(m_fromMap.EpsgCode, out m_fromSystem))
                {
                // internal cnstant error
                throw new CoordTrafoException(CoordTrafoException.ExceptionCodeType.COORD_SYSTEM_NOT_FOUND, "epsg code " + m_fromMap.EpsgCode + " unknown");
                }

            if (!ZenbetecMapRepository.TryGetMapByName(outputSystem, out m_toMap))
                {
                // code error
                throw new CoordTrafoException(CoordTrafoException.ExceptionCodeType.ZENBETEC_MAP_NOT_FOUND, "zenbetec map " + outputSystem + " unknown");
                }

            if (!EPSGRepository.TryGetCoordSystemByEpsg(m_toMap.EpsgCode, out m_toSystem))
                {
                // internal cnstant error
                throw new CoordTrafoException(CoordTrafoException.ExceptionCodeType.COORD_SYSTEM_NOT_FOUND, "epsg code " + m_toMap.EpsgCode + " unknown");
                }
            if (loggingProtocol != null && loggingProtocol.Length > 0)
                {
                Protocol.Append("coord trafo initialized, using SRIDs " + m_fromMap.EpsgCode + " -> " + m_toMap.EpsgCode, loggingProtocol);
                }
            }
        }

    #endregion
    }
