/*
 * Reads the embedded SRID resource, one "code;WKT" entry per line, and registers each parsed
 * system in EPSGRepository under its code. GetSRIDs is a lazy iterator, so its exceptions surface
 * while ReadSRID enumerates it, which Basics reports as READ_SRIDS_ERROR.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ProjNet.IO.CoordinateSystems;
using ProjNet.CoordinateSystems;
using Zenbetec.CoordTrafo.Exception;
using Zenbetec.CoordTrafo.resource;


namespace Zenbetec.CoordTrafo.SRID
    {
    class SRIDReader
        {
        internal struct WKTstring
            {
            public int EpsgCode;
            public string WKT;
            }

        /// <summary>
        /// reads the epsg codes and their wkt from the embedded srid resource
        /// </summary>
        /// <returns></returns>
        internal static IEnumerable<WKTstring> GetSRIDs()
            {
            string[] lines = Resource.SRID.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Because this is an iterator, the throw happens on the first enumeration step, not
            // when GetSRIDs is called.
            if (lines.Length < 1)
                {
                // programming error
                throw new CoordTrafoException(CoordTrafoException.ExceptionCodeType.READ_SRIDS_ERROR, "srid resource invalid");
                }

            foreach (string lineWithComment in lines)
                {
                string line = lineWithComment;
                // The '#' comment is cut first, so a ';' inside a comment is not read as the
                // separator.
                int cutIndex = line.IndexOf('#');
                if (cutIndex > -1)
                    {
                    line = line.Substring(0, cutIndex);
                    }

                // Lines without ';' after the comment is cut are skipped.
                cutIndex = line.IndexOf(';');
                if (cutIndex > -1)
                    {
                    WKTstring wktString = new WKTstring();
                    // A code that is not numeric makes int.Parse throw, which ends the
                    // enumeration.
                    wktString.EpsgCode = int.Parse(line.Substring(0, cutIndex));
                    // The WKT is everything after the first ';'.
                    wktString.WKT = line.Substring(cutIndex + 1);
                    yield return wktString;
                    }
                }
            }

        /// <summary>
        /// reads and stores all srids of the embedded srid resource
        /// </summary>
        /// <param name="loggingProtocol"></param>
        internal void ReadSRID(params StringBuilder[] loggingProtocol)
            {
            int count = 0;
            foreach (WKTstring wktString in GetSRIDs())
                {
                // add to epsg hash
                CoordinateSystem system = CoordinateSystemWktReader.Parse(wktString.WKT) as CoordinateSystem;
                EPSGRepository.AddCoordSystem(wktString.EpsgCode, system);
                count++;
                }

            // Logs how many codes were registered.
            Protocol.Append(count + " systems read from embedded srid resource", loggingProtocol);
            }
        }
    }
