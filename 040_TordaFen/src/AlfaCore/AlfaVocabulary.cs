using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The texts of one source (PLATFORM, METAMODEL, GUIDEPAGES, DesignTemplates, a solution ...)
    /// in one culture. The invariant culture holds the originals; any other culture holds the
    /// translations of those originals.
    /// </summary>
    public partial class AlfaVocabulary
    {
        public const string XMLTAG = "AlfaVocabulary";

        /// <summary>Longest text the vocabulary tables store.</summary>
        public const int maxInDbStringWidth = 2000;

        private readonly AlfaVocEntryCollection entries;

        public AlfaVocabulary()
            : this(CultureInfo.InvariantCulture.LCID, string.Empty)
        {
        }

        /// <summary>An originals vocabulary (invariant culture) of a source.</summary>
        public AlfaVocabulary(string aSource)
            : this(CultureInfo.InvariantCulture.LCID, aSource)
        {
        }

        public AlfaVocabulary(int aCulture, string aSource)
        {
            Culture = aCulture;
            Source = aSource;
            entries = new AlfaVocEntryCollection(this);
        }

        /// <summary>LCID of the vocabulary's culture; the invariant LCID for originals.</summary>
        public int Culture { get; set; }
        public string Source { get; set; }
        public AlfaVocEntryCollection Entries { get { return entries; } }
        public int Count { get { return entries.Count; } }

        /// <summary>True for the originals vocabulary (invariant culture).</summary>
        public bool IsOriginal { get { return Culture == CultureInfo.InvariantCulture.LCID; } }

        /// <summary>True when the vocabulary is missing or has no entries.</summary>
        public static bool IsEmpty(AlfaVocabulary aVoc)
        {
            return aVoc == null || aVoc.Count == 0;
        }

        /// <summary>
        /// Adds a scanned original, or returns the entry already holding it, widened to the given
        /// accessibility. Empty texts are rejected with null.
        /// </summary>
        public AlfaVocEntry AddOriginal(string anOriginal, AlfaAccessibility anAccess, bool bIsMasterOriginal, int anOrigCulture)
        {
            if (string.IsNullOrWhiteSpace(anOriginal))
                return null;
            AlfaVocEntry entry = entries.Find(anOriginal);
            if (entry == null)
            {
                entry = new AlfaVocEntry(anOriginal);
                entry.Accessibility = anAccess;
                entry.OrigCulture = anOrigCulture;
                entry.CreateDate = DateTime.Now;
                entry.IsMasterOriginal = bIsMasterOriginal;
                entries.Add(entry);
            }
            else
            {
                entry.Accessibility = AccessibilityUtils.Max(entry.Accessibility, anAccess);
                if (bIsMasterOriginal)
                    entry.IsMasterOriginal = true;
            }
            return entry;
        }

        /// <summary>
        /// Takes over the originals of an imported vocabulary: new ones are added, known ones are
        /// revived and widened to the imported accessibility.
        /// </summary>
        public void AddOriginals(AlfaVocabulary anImported)
        {
            foreach (AlfaVocEntry imp in anImported.Entries.Values)
            {
                AlfaVocEntry entry = entries.Find(imp.Original);
                if (entry == null)
                {
                    entry = imp.Clone();
                    entry.Source = Source;
                    entry.Reference = null;
                    entry.InstGuid = null;
                    entries.Add(entry);
                }
                else
                {
                    entry.Accessibility = AccessibilityUtils.Max(entry.Accessibility, imp.Accessibility);
                    entry.Obsolete = false;
                    entry.ObsoleteDate = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Adds the stored entries of <paramref name="aDBVoc"/> that this vocabulary lacks, so
        /// texts no longer scanned stay known (with their stored obsolete state).
        /// </summary>
        public void AddDBEntries(AlfaVocabulary aDBVoc)
        {
            if (aDBVoc == null)
                return;
            foreach (AlfaVocEntry dbEntry in aDBVoc.Entries.Values)
            {
                if (!entries.ContainsKey(dbEntry.Original))
                    entries.Add(dbEntry);
            }
        }

        /// <summary>
        /// Takes the database identity (reference, GUID, hash, creation date) of the stored
        /// entries of the same original; <paramref name="bOverwrite"/> replaces identities already
        /// set here. With <paramref name="bSaveReviewInfo"/> the review data is taken over too.
        /// </summary>
        public void UpdateReferences(AlfaVocabulary aDBVoc, bool bOverwrite, bool bSaveReviewInfo)
        {
            if (aDBVoc == null)
                return;
            foreach (AlfaVocEntry entry in entries.Values)
            {
                AlfaVocEntry dbEntry = aDBVoc.Entries.Find(entry.Original);
                if (dbEntry == null)
                    continue;
                if (bOverwrite || AlfaReference.IsNullOrEmpty(entry.Reference))
                    entry.Reference = dbEntry.Reference;
                if (bOverwrite || string.IsNullOrEmpty(entry.InstGuid))
                    entry.InstGuid = dbEntry.InstGuid;
                if (bOverwrite || string.IsNullOrEmpty(entry.HashedId))
                    entry.HashedId = dbEntry.HashedId;
                if (dbEntry.CreateDate != DateTime.MinValue)
                    entry.CreateDate = dbEntry.CreateDate;
                if (bSaveReviewInfo)
                    entry.CopyReviewInfo(dbEntry);
            }
        }

        /// <summary>
        /// Fills this translation vocabulary from <paramref name="anImported"/> for the originals
        /// of <paramref name="anOriginals"/>. Entries are matched by hash when
        /// <paramref name="bWithUniqueIds"/> is set, else by original. Developers take over
        /// standard translations; customer translations are always taken. Existing translations
        /// are replaced only with <paramref name="bOverwrite"/>; with
        /// <paramref name="bOnlyUntranslated"/> entries already translated here are left alone.
        /// Imported texts without original are reported to <paramref name="errInfo"/>. With
        /// <paramref name="bClearEntireContent"/> the vocabulary is emptied first.
        /// Returns true when anything changed.
        /// </summary>
        public bool UpdateTranslations(bool bClearEntireContent, AlfaVocabulary anOriginals, AlfaVocabulary anImported, bool bIsDeveloper, bool bOverwrite, ITranslationErrorInfo errInfo, bool bWithUniqueIds, bool bOnlyUntranslated)
        {
            bool changed = false;
            if (bClearEntireContent && entries.Count > 0)
            {
                entries.Clear();
                changed = true;
            }
            if (anOriginals == null || anImported == null)
                return changed;

            Dictionary<string, AlfaVocEntry> byHash = null;
            if (bWithUniqueIds)
            {
                byHash = new Dictionary<string, AlfaVocEntry>(StringComparer.Ordinal);
                foreach (AlfaVocEntry o in anOriginals.Entries.Values)
                {
                    if (!string.IsNullOrEmpty(o.HashedId))
                        byHash[o.HashedId] = o;
                }
            }

            foreach (AlfaVocEntry imp in anImported.Entries.Values)
            {
                AlfaVocEntry orig = null;
                if (byHash != null && !string.IsNullOrEmpty(imp.HashedId))
                    byHash.TryGetValue(imp.HashedId, out orig);
                if (orig == null)
                    orig = anOriginals.Entries.Find(imp.Original);
                if (orig == null)
                {
                    if (errInfo != null)
                        errInfo.AddTrNotFoundOriginal(anImported.Source, imp);
                    continue;
                }
                if (!imp.IsTranslated)
                    continue;

                AlfaVocEntry entry = entries.Find(orig.Original);
                bool isNew = entry == null;
                if (!isNew && bOnlyUntranslated && entry.IsTranslated)
                    continue;
                if (isNew)
                {
                    entry = new AlfaVocEntry(orig.Original);
                    entry.CreateDate = DateTime.Now;
                }
                bool entryChanged = isNew;
                if (entry.HashedId != orig.HashedId || entry.Accessibility != orig.Accessibility || entry.OrigCulture != orig.OrigCulture)
                {
                    entry.HashedId = orig.HashedId;
                    entry.Accessibility = orig.Accessibility;
                    entry.OrigCulture = orig.OrigCulture;
                    entryChanged = true;
                }
                if (bIsDeveloper && !string.IsNullOrEmpty(imp.trans) && imp.trans != entry.trans
                    && (bOverwrite || string.IsNullOrEmpty(entry.trans)))
                {
                    entry.trans = imp.trans;
                    entry.auto = imp.auto;
                    entryChanged = true;
                }
                if (!string.IsNullOrEmpty(imp.custom) && imp.custom != entry.custom
                    && (bOverwrite || string.IsNullOrEmpty(entry.custom)))
                {
                    entry.custom = imp.custom;
                    entryChanged = true;
                }
                if (entryChanged)
                {
                    if (isNew)
                    {
                        if (!entry.IsTranslated)
                            continue;
                        entries.Add(entry);
                    }
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>Gives every entry the same accessibility.</summary>
        public void SetAccessibility(AlfaAccessibility anAccess)
        {
            foreach (AlfaVocEntry entry in entries.Values)
                entry.Accessibility = anAccess;
        }

        /// <summary>Lowers every entry wider than <paramref name="aMax"/> to it.</summary>
        public void SetMaxAccessibility(AlfaAccessibility aMax)
        {
            foreach (AlfaVocEntry entry in entries.Values)
            {
                if ((byte)entry.Accessibility > (byte)aMax)
                    entry.Accessibility = aMax;
            }
        }

        public void SetIsMasterOriginal(bool bValue)
        {
            foreach (AlfaVocEntry entry in entries.Values)
                entry.IsMasterOriginal = bValue;
        }

        /// <summary>Marks every translation as made by hand.</summary>
        public void SetAsNotAutomatedTranslation()
        {
            foreach (AlfaVocEntry entry in entries.Values)
                entry.auto = false;
        }

        /// <summary>
        /// Drops the database identity of every entry, so a restore inserts them with new ids.
        /// </summary>
        public void ClearReferencesBeforeRestore()
        {
            foreach (AlfaVocEntry entry in entries.Values)
            {
                entry.Reference = null;
                entry.InstGuid = null;
            }
        }

        /// <summary>Normalises the line breaks of all texts; true when one changed.</summary>
        public bool RescanStrings()
        {
            bool changed = false;
            foreach (AlfaVocEntry entry in entries.Values.ToList())
            {
                string before = entry.Original;
                if (entry.RescanLineBreaks())
                {
                    changed = true;
                    if (before != entry.Original)
                    {
                        entries.Remove(before);
                        entries.Add(entry);
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Writes culture, source and entries. The flags are passed on to every entry
        /// (AlfaVocEntry.PutIntoStream).
        /// </summary>
        public void PutIntoStream(BinaryWriter aWriter, bool bWithReferences, bool bLanguageNeutral)
        {
            aWriter.Write(Culture);
            aWriter.Write(Source ?? string.Empty);
            aWriter.Write(entries.Count);
            foreach (AlfaVocEntry entry in entries.Values)
                entry.PutIntoStream(aWriter, bWithReferences, bLanguageNeutral);
        }

        /// <summary>Replaces the content with a vocabulary written by PutIntoStream.</summary>
        public void GetFromStream(BinaryReader aReader)
        {
            entries.Clear();
            Culture = aReader.ReadInt32();
            Source = aReader.ReadString();
            int count = aReader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                AlfaVocEntry entry = new AlfaVocEntry();
                entry.GetFromStream(aReader);
                entry.Source = Source;
                entries.Add(entry);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("Culture", XmlConvert.ToString(Culture));
            writer.WriteAttributeString("Source", Source ?? string.Empty);
            foreach (AlfaVocEntry entry in entries.Values)
                entry.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the vocabulary element the reader stands on, up to its closing tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            entries.Clear();
            string s = reader.GetAttribute("Culture");
            Culture = string.IsNullOrEmpty(s) ? CultureInfo.InvariantCulture.LCID : XmlConvert.ToInt32(s);
            Source = reader.GetAttribute("Source") ?? string.Empty;
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG)
                    return;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == AlfaVocEntry.XMLTAG)
                {
                    AlfaVocEntry entry = new AlfaVocEntry();
                    entry.ReadXml(reader);
                    entry.Source = Source;
                    entries.Add(entry);
                }
            }
        }

        public override string ToString()
        {
            return Source + " (" + Culture.ToString(CultureInfo.InvariantCulture) + ")";
        }
    
        /// <summary>
        /// A vocabulary of the same culture and source with the standard entries only: those that
        /// are not the configuration's own (private) strings.
        /// </summary>
        public AlfaVocabulary GetStandardVocabulary()
        {
            return CopyEntries(e => e.Accessibility != AlfaAccessibility.Private);
        }

        /// <summary>
        /// A vocabulary of the same culture and source with the configuration's own (private)
        /// entries only.
        /// </summary>
        public AlfaVocabulary GetConfigVocabulary()
        {
            return CopyEntries(e => e.Accessibility == AlfaAccessibility.Private);
        }

        private AlfaVocabulary CopyEntries(Func<AlfaVocEntry, bool> aFilter)
        {
            AlfaVocabulary voc = new AlfaVocabulary(Culture, Source);
            foreach (AlfaVocEntry entry in entries.Values)
            {
                if (aFilter(entry))
                    voc.Entries.Add(entry);
            }
            return voc;
        }

        /// <summary>Removes the customer's translations of all entries.</summary>
        public void ClearCustomTranslation()
        {
            foreach (AlfaVocEntry entry in entries.Values)
                entry.CustomerTranslation = string.Empty;
        }
    }
}
