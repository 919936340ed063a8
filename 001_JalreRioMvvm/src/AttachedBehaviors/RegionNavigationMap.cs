/*
 * Maps region names to focus behaviors through weak references, so being registered does not keep
 * a behavior alive; an entry whose target was collected is dropped when read.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace JalreRio.Mvvm.AttachedBehaviors {
    public class RegionNavigationMap {
        private Dictionary<string, WeakReference> fMap;
        public RegionNavigationMap() {
            fMap = new Dictionary<string, WeakReference>();
        }

        public bool ContainsKey(string key) {
            return fMap.ContainsKey(key);
        }

        public RegionNavigationFocusBehavior this[string key] {
            get {
                // fMap[key] throws KeyNotFoundException for an unknown key, so callers test
                // ContainsKey first.
                RegionNavigationFocusBehavior retVal = fMap[key].Target as RegionNavigationFocusBehavior;
                if (retVal == null) fMap.Remove(key); // clean up dictionary!
                return retVal;
            }

        }

        public void Add(string key, RegionNavigationFocusBehavior val) {
            // An existing key is removed first, so Add replaces its entry rather than throwing.
            if (fMap.ContainsKey(key))
                fMap.Remove(key);
            fMap.Add(key, new WeakReference(val, false));
        }
        public void Remove(string key) {
            if (fMap.ContainsKey(key))
                fMap.Remove(key);
        }
    }
}
