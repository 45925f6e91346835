using System;
using System.Collections.Generic;

namespace QuanoLix
{
    /// <summary>
    /// The entries of an object view (content area) or the sub entries of one entry, e.g. the
    /// items of a content page. Indicators and evaluations are identified by name and Parameter,
    /// all other entries by name and ConfigName; both lookups also compare the content repository
    /// and system repository flags.
    /// </summary>
    public partial class AlfaViewEntryArray : List<AlfaViewEntry>
    {
        public AlfaViewEntryArray()
        {
        }

        public AlfaViewEntryArray(IEnumerable<AlfaViewEntry> anEntries) : base(anEntries)
        {
        }

        /// <summary>
        /// Creates a content page entry with the given name, appends it and returns it.
        /// </summary>
        public AlfaViewEntry AddPage(string aName)
        {
            return AddEntry(aName, AlfaViewEntry.Types.Page);
        }

        /// <summary>
        /// Creates an indicator entry with the given name, appends it and returns it. The caller
        /// sets the evaluation type as Parameter.
        /// </summary>
        public AlfaViewEntry AddIndicator(string aName)
        {
            return AddEntry(aName, AlfaViewEntry.Types.Indicator);
        }

        /// <summary>
        /// Creates an evaluation entry with the given name, appends it and returns it.
        /// </summary>
        public AlfaViewEntry AddEvaluation(string aName)
        {
            return AddEntry(aName, AlfaViewEntry.Types.Evaluation);
        }

        private AlfaViewEntry AddEntry(string aName, AlfaViewEntry.Types aType)
        {
            AlfaViewEntry entry = new AlfaViewEntry(aName, aType);
            Add(entry);
            return entry;
        }

        /// <summary>
        /// The first entry of the type and name whose Parameter and repository flags match, and
        /// its index; (null, -1) when there is none. A null parameter counts as "".
        /// </summary>
        public (AlfaViewEntry, int) FindByNameAndParameter(AlfaViewEntry.Types aType, string aName, string aParameter, bool isContentRepositoryItem, bool isSystemRepoItem = false)
        {
            return Find(aType, aName, isContentRepositoryItem, isSystemRepoItem, e => SameText(e.Parameter, aParameter));
        }

        /// <summary>
        /// The first entry of the type and name whose ConfigName and repository flags match, and
        /// its index; (null, -1) when there is none. A null config name counts as "".
        /// </summary>
        public (AlfaViewEntry, int) FindByNameAndConfigName(AlfaViewEntry.Types aType, string aName, string aConfigName, bool isContentRepositoryItem, bool isSystemRepoItem = false)
        {
            return Find(aType, aName, isContentRepositoryItem, isSystemRepoItem, e => SameText(e.ConfigName, aConfigName));
        }

        /// <summary>
        /// Removes every entry FindByNameAndParameter would match; returns how many were removed.
        /// </summary>
        public int RemoveByNameAndParameter(AlfaViewEntry.Types aType, string aName, string aParameter, bool isContentRepositoryItem, bool isSystemRepoItem = false)
        {
            return RemoveAll(e => Matches(e, aType, aName, isContentRepositoryItem, isSystemRepoItem) && SameText(e.Parameter, aParameter));
        }

        /// <summary>
        /// Removes every entry FindByNameAndConfigName would match; returns how many were removed.
        /// </summary>
        public int RemoveByNameAndConfigName(AlfaViewEntry.Types aType, string aName, string aConfigName, bool isContentRepositoryItem, bool isSystemRepoItem = false)
        {
            return RemoveAll(e => Matches(e, aType, aName, isContentRepositoryItem, isSystemRepoItem) && SameText(e.ConfigName, aConfigName));
        }

        /// <summary>
        /// The entries of this array that are not in anOther (entries are equal when type and name
        /// match), in this array's order.
        /// </summary>
        public AlfaViewEntryArray Difference(AlfaViewEntryArray anOther)
        {
            AlfaViewEntryArray res = new AlfaViewEntryArray();
            HashSet<AlfaViewEntry> other = anOther != null ? new HashSet<AlfaViewEntry>(anOther) : new HashSet<AlfaViewEntry>();
            foreach (AlfaViewEntry entry in this)
            {
                if (entry != null && !other.Contains(entry))
                    res.Add(entry);
            }
            return res;
        }

        private (AlfaViewEntry, int) Find(AlfaViewEntry.Types aType, string aName, bool isContentRepositoryItem, bool isSystemRepoItem, Predicate<AlfaViewEntry> aKeyMatch)
        {
            for (int i = 0; i < Count; i++)
            {
                AlfaViewEntry entry = this[i];
                if (Matches(entry, aType, aName, isContentRepositoryItem, isSystemRepoItem) && aKeyMatch(entry))
                    return (entry, i);
            }
            return (null, -1);
        }

        private static bool Matches(AlfaViewEntry anEntry, AlfaViewEntry.Types aType, string aName, bool isContentRepositoryItem, bool isSystemRepoItem)
        {
            return anEntry != null
                && anEntry.Type == aType
                && SameText(anEntry.Name, aName)
                && anEntry.IsContentRepositoryItem == isContentRepositoryItem
                && anEntry.IsSystemRepoItem == isSystemRepoItem;
        }

        private static bool SameText(string a, string b)
        {
            return string.Equals(a ?? "", b ?? "", StringComparison.Ordinal);
        }
    }
}
