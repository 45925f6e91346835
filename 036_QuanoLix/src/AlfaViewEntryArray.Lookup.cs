using System;
using System.Collections.Generic;

namespace QuanoLix
{
    public partial class AlfaViewEntryArray
    {
        /// <summary>
        /// The index of the first entry of the given type and name (names compared exactly), or -1
        /// when there is none. Parameter, config name and repository flags are not compared.
        /// </summary>
        public int IndexOf(AlfaViewEntry.Types aType, string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                AlfaViewEntry entry = this[i];
                if (entry != null && entry.Type == aType && SameText(entry.Name, aName))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The first entry of the given type and name, or null when there is none (see IndexOf).
        /// </summary>
        public AlfaViewEntry Find(AlfaViewEntry.Types aType, string aName)
        {
            int index = IndexOf(aType, aName);
            return index != -1 ? this[index] : null;
        }

        /// <summary>
        /// The first entry with the given name (compared exactly), whatever its type, or null when
        /// there is none.
        /// </summary>
        public AlfaViewEntry Find(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                AlfaViewEntry entry = this[i];
                if (entry != null && SameText(entry.Name, aName))
                    return entry;
            }
            return null;
        }

        /// <summary>
        /// All entries of the given type, this array's and those of the entries below them
        /// (sub-entries), depth first.
        /// </summary>
        public List<AlfaViewEntry> GetAllEntriesByType(AlfaViewEntry.Types aType)
        {
            List<AlfaViewEntry> result = new List<AlfaViewEntry>();
            foreach (AlfaViewEntry entry in this)
            {
                if (entry == null)
                    continue;
                if (entry.Type == aType)
                    result.Add(entry);
                if (entry.SubEntries != null)
                    result.AddRange(entry.SubEntries.GetAllEntriesByType(aType));
            }
            return result;
        }
    }
}
