using System;
using System.Collections.Generic;

namespace QuanoLix
{
    /// <summary>
    /// List of schemes with lookup by exact, case-sensitive name or by reference. Each lookup
    /// returns the first match, or null when none is found.
    /// </summary>
    [Serializable]
    public class TorlafenViewSchemeArray : List<TorlafenViewScheme>
    {
        public TorlafenViewScheme FindByName(string aName)
        {
            return Find(delegate(TorlafenViewScheme vwSch) { return (vwSch.Name.Equals(aName)); });
        }
        public TorlafenViewScheme FindByReference(TorlafenReference aRef)
        {
            return Find(delegate(TorlafenViewScheme vwSch) { return (vwSch.Reference.Equals(aRef)); });
        }
        public bool Contains(string aName)
        {
            return (FindByName(aName) != null);
        }
    }
}
