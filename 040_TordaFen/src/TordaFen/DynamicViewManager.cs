using QuanoLix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordaFen
{
    /// <summary>
    /// Additions and lookups share one lock, so a lookup never sees a definition mid-insert.
    /// </summary>
    public class DynamicViewManager
    {
        private TorlafenViewManagerDefs vmDefs;
        private TorlafenNameObjectCollection allCont;
        private object accessLock = new object();

        public DynamicViewManager()
        {
            vmDefs = new TorlafenViewManagerDefs();
            allCont = vmDefs.GetAllContainers();
        }

        public void AddObject(TorlafenObjectDef anObj)
        {
            lock (accessLock)
            {
                vmDefs.AddDefObject(anObj);
            }
        }

        public TorlafenObjectDef GetObject(String aName, String aContName)
        {
            lock (accessLock)
            {
                // Returns null when the container is absent or no name matches. Name comparison is
                // exact and case-sensitive.
                return ((System.Collections.IList)allCont[aContName])?.OfType<TorlafenObjectDef>()?.FirstOrDefault(obj => obj.Name.Equals(aName));
            }
        }

        public TorlafenObjectDef GetObject(TorlafenReference aRef, String aContName)
        {
            lock (accessLock)
            {
                return ((System.Collections.IList)allCont[aContName])?.OfType<TorlafenObjectDef>()?.FirstOrDefault(obj => obj.Reference.Equals(aRef));
            }
        }
    }
}
