/*
 * Static lookup from EPSG code to parsed ProjNet coordinate system. AddCoordSystem uses
 * Dictionary.Add, so adding a code twice throws ArgumentException instead of replacing the entry.
 */
using System.Collections.Generic;
using ProjNet.CoordinateSystems;



namespace Zenbetec.CoordTrafo.SRID
    {
    class EPSGRepository
        {
        private static Dictionary<int, CoordinateSystem> s_coordSystemDict = new Dictionary<int, CoordinateSystem>();

        internal static bool AddCoordSystem(int epsg, CoordinateSystem system)
            {
            s_coordSystemDict.Add(epsg, system);
            return true;
            }

        internal static bool TryGetCoordSystemByEpsg(int epsg, out CoordinateSystem system)
            {
            return (s_coordSystemDict.TryGetValue(epsg, out system));
            }
        }
    }
