using System;
using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// List of API cultures; each name is expected once.
    /// </summary>
    public class AlfaApiCultureArray : List<AlfaApiCulture>
    {
        public AlfaApiCultureArray()
        { }

        /// <summary>
        /// The API culture named aName (case-insensitive), or null.
        /// </summary>
        /// <summary>True when the array holds a culture of that name.</summary>
        public bool Contains(string aName)
        {
            return Find(aName) != null;
        }

        public AlfaApiCulture Find(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (string.Equals(this[i].Name, aName, StringComparison.OrdinalIgnoreCase))
                {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the content with copies of aSource's API cultures.
        /// </summary>
        public void Set(AlfaApiCultureArray aSource)
        {
            Clear();
            for (int i = 0; i < aSource.Count; i++)
            {
                Add(new AlfaApiCulture(aSource[i]));
            }
        }
    }
}
