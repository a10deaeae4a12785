/*
 * Process-wide registry of maps keyed by upper-cased name, so lookups ignore case. The static
 * dictionary has no locking of its own.
 */
using System;
using System.Collections.Generic;


namespace Zenbetec.CoordTrafo.Map
    {
    class ZenbetecMapRepository
        {
        static private Dictionary<string, ZenbetecMap> s_mapDict = new Dictionary<string, ZenbetecMap>();

        internal static bool AddMap(ZenbetecMap map)
            {
            // A name already present keeps the first map registered, and the method still returns
            // true.
            if (!s_mapDict.ContainsKey(map.Name.ToUpper()))
                {
                s_mapDict.Add(map.Name.ToUpper(), map);
                }
            return true;
            }

        internal static bool TryGetMapByName(string name, out ZenbetecMap map)
            {
            return (s_mapDict.TryGetValue(name.ToUpper(), out map));
            }

        internal static List<string> GetAllAvailableMaps()
            {
            // Returns the upper-cased keys in a new list, so callers cannot change the registry
            // through it.
            List<string> list = new List<string>();
            foreach (string name in s_mapDict.Keys)
                {
                list.Add(name);
                }
            return list;
            }
        }
    }
