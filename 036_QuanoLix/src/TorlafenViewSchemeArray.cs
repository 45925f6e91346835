/*
 * Keeps a list of view schemes with lookups that return the first scheme matching a name or a
 * reference, or null, through List.Find.
 */
using System;
using System.Collections.Generic;

namespace QuanoLix
{
    [Serializable]
    public class AlfaViewSchemeArray : List<AlfaViewScheme>
    {
        public AlfaViewScheme FindByName(string aName)
        {
            return Find(delegate(AlfaViewScheme vwSch) { return (vwSch.Name.Equals(aName)); });
        }
        public AlfaViewScheme FindByReference(AlfaReference aRef)
        {
            return Find(delegate(AlfaViewScheme vwSch) { return (vwSch.Reference.Equals(aRef)); });
        }
        /// <summary>
        /// Name-based overload beside the inherited List.Contains(AlfaViewScheme), which compares
        /// objects instead.
        /// </summary>
        public bool Contains(string aName)
        {
            return (FindByName(aName) != null);
        }
    }
}
