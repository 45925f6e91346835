using System;
using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// The entries of one vocabulary, keyed by their original text. Adding an entry whose original
    /// is already present replaces the stored one.
    /// </summary>
    public partial class AlfaVocEntryCollection : Dictionary<string, AlfaVocEntry>
    {
        private readonly AlfaVocabulary owner;

        public AlfaVocEntryCollection()
            : base(StringComparer.Ordinal)
        {
        }

        public AlfaVocEntryCollection(AlfaVocabulary anOwner)
            : base(StringComparer.Ordinal)
        {
            owner = anOwner;
        }

        /// <summary>
        /// Adds the entry under its original; an entry without source takes the source of the
        /// owning vocabulary.
        /// </summary>
        public void Add(AlfaVocEntry anEntry)
        {
            if (anEntry == null)
                return;
            if (owner != null && string.IsNullOrEmpty(anEntry.Source))
                anEntry.Source = owner.Source;
            this[anEntry.Original] = anEntry;
        }

        /// <summary>The entry for an original, or null.</summary>
        public AlfaVocEntry Find(string anOriginal)
        {
            AlfaVocEntry entry;
            if (anOriginal != null && TryGetValue(anOriginal, out entry))
                return entry;
            return null;
        }

        /// <summary>
        /// Marks every entry obsolete, stamping the date on those that were not yet. A scan then
        /// revives the texts it still finds.
        /// </summary>
        public void Obsolete()
        {
            DateTime now = DateTime.Now;
            foreach (AlfaVocEntry entry in Values)
            {
                if (!entry.Obsolete)
                {
                    entry.Obsolete = true;
                    entry.ObsoleteDate = now;
                }
            }
        }

        /// <summary>Forgets the source contexts and technical infos of every entry.</summary>
        public void ClearSourceContextAndTechInfo()
        {
            foreach (AlfaVocEntry entry in Values)
                entry.ClearSourceContextAndTechInfo();
        }

        /// <summary>
        /// Brings hash, reference and replace data of these entries in line with the stored
        /// entries of the same original: what is missing here is taken from there.
        /// </summary>
        public void RefreshReplaces(AlfaVocEntryCollection aStored)
        {
            if (aStored == null || ReferenceEquals(aStored, this))
                return;
            foreach (AlfaVocEntry entry in Values)
            {
                AlfaVocEntry stored = aStored.Find(entry.Original);
                if (stored == null)
                    continue;
                if (string.IsNullOrEmpty(entry.HashedId))
                    entry.HashedId = stored.HashedId;
                if (QuanoLix.AlfaReference.IsNullOrEmpty(entry.Reference))
                    entry.Reference = stored.Reference;
                if (string.IsNullOrEmpty(entry.InstGuid))
                    entry.InstGuid = stored.InstGuid;
                if (QuanoLix.AlfaReference.IsNullOrEmpty(entry.Replaces))
                    entry.Replaces = stored.Replaces;
            }
        }
    }
}
