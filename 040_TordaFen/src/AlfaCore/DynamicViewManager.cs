/*
 * Keeps object definitions in a view-manager definition set and finds one by name or by reference
 * within a named container. A single lock serializes additions and lookups.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore
{
    public class DynamicViewManager
    {
        private AlfaViewManagerDefs vmDefs;
        private AlfaNameObjectCollection allCont;
        private object accessLock = new object();

        public DynamicViewManager()
        {
            vmDefs = new AlfaViewManagerDefs();
            // The container collection is taken once here, and every lookup reads from it.
            allCont = vmDefs.GetAllContainers();
        }

        public void AddObject(AlfaObjectDef anObj)
        {
            lock (accessLock)
            {
                vmDefs.AddDefObject(anObj);
            }
        }

        public AlfaObjectDef GetObject(String aName, String aContName)
        {
            lock (accessLock)
            {
                // Returns null when the container is absent or nothing matches; the name
                // comparison is ordinal and case-sensitive, and the first match wins.
                return ((System.Collections.IList)allCont[aContName])?.OfType<AlfaObjectDef>()?.FirstOrDefault(obj => obj.Name.Equals(aName));
            }
        }

        public AlfaObjectDef GetObject(AlfaReference aRef, String aContName)
        {
            lock (accessLock)
            {
                // Same lookup as above, but matching on Reference.Equals.
                return ((System.Collections.IList)allCont[aContName])?.OfType<AlfaObjectDef>()?.FirstOrDefault(obj => obj.Reference.Equals(aRef));
            }
        }
    }
}
