/*
 * Keeps one shared RegionNavigationMap per region group name, used both to register regions and to
 * move focus between them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JalreRio.Mvvm.AttachedBehaviors {
    public static class RegionNavigation {
        private static Dictionary<string, RegionNavigationMap> fAllMaps;
        static RegionNavigation() {
            fAllMaps = new Dictionary<string, RegionNavigationMap>();
        }


        /// <summary>
        /// Creates and stores an empty map on first request, so it never returns null and repeated
        /// names share one instance.
        /// </summary>
        public static RegionNavigationMap Lookup(string regionGroupName) {
            RegionNavigationMap map = null;
            if (fAllMaps.ContainsKey(regionGroupName))
                map = fAllMaps[regionGroupName];
            else {
                map = new RegionNavigationMap();
                fAllMaps[regionGroupName] = map;
            }
            return map;
        }

    }
}
