using System;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaVocabulary
    {
        /// <summary>
        /// Copies the standard translation of every entry into its customer translation (an
        /// imported file loaded as the customer's own translations).
        /// </summary>
        public void CopyToCustomTranslation()
        {
            foreach (AlfaVocEntry entry in entries.Values)
            {
                if (!string.IsNullOrEmpty(entry.trans))
                    entry.custom = entry.trans;
            }
        }

        /// <summary>
        /// Rebuilds each entry's technical infos from the infos recorded with its source contexts
        /// (kept as comma-separated names), so an export can tell where a text is used.
        /// </summary>
        public void RescanTechInfo()
        {
            foreach (AlfaVocEntry entry in entries.Values)
            {
                foreach (object value in entry.SourceContextInfoHash.Values)
                {
                    string infos = value as string;
                    if (string.IsNullOrEmpty(infos))
                        continue;
                    foreach (string name in infos.Split(','))
                    {
                        VocEntryTechInfo info;
                        if (Enum.TryParse(name.Trim(), out info))
                            entry.AdjoinTechInfo(info);
                    }
                }
            }
        }

        /// <summary>
        /// Brings this translation vocabulary in line with the originals of its source: each entry
        /// takes the hash, accessibility, original culture and obsolete state of its original; an
        /// entry whose original is gone becomes obsolete. True when an entry changed.
        /// </summary>
        public bool Rescan(AlfaVocabulary anOriginals)
        {
            if (anOriginals == null)
                return false;
            bool changed = false;
            foreach (AlfaVocEntry entry in entries.Values)
            {
                AlfaVocEntry orig = anOriginals.Entries.Find(entry.Original);
                if (orig == null)
                {
                    if (!entry.Obsolete)
                    {
                        entry.Obsolete = true;
                        entry.ObsoleteDate = DateTime.Now;
                        changed = true;
                    }
                    continue;
                }
                if (entry.HashedId != orig.HashedId || entry.Accessibility != orig.Accessibility
                    || entry.OrigCulture != orig.OrigCulture || entry.Obsolete != orig.Obsolete)
                {
                    entry.HashedId = orig.HashedId;
                    entry.Accessibility = orig.Accessibility;
                    entry.OrigCulture = orig.OrigCulture;
                    entry.Obsolete = orig.Obsolete;
                    entry.ObsoleteDate = orig.ObsoleteDate;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Writes the vocabulary to the file <paramref name="aFilePath"/>; automated translations
        /// only with <paramref name="bWithAutomated"/> (by default the whole vocabulary).
        /// </summary>
        public void WriteXml(string aFilePath, bool bWithAutomated = true)
        {
            AlfaVocabulary voc = bWithAutomated ? this : CopyEntries(e => !e.auto);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(aFilePath, settings))
            {
                writer.WriteStartDocument();
                voc.WriteXml(writer);
                writer.WriteEndDocument();
            }
        }
    }

    public partial class AlfaVocCompilation
    {
        /// <summary>
        /// A compilation of the same culture with the standard entries of each vocabulary only
        /// (AlfaVocabulary.GetStandardVocabulary), the design template strings kept.
        /// </summary>
        public AlfaVocCompilation GetStandardCompilation()
        {
            AlfaVocCompilation comp = new AlfaVocCompilation(Culture);
            comp.DesignTemplateStrings = DesignTemplateStrings;
            foreach (AlfaVocabulary voc in GetAllVocabularies())
                comp.AddVocabulary(voc.GetStandardVocabulary());
            return comp;
        }
    }

    public partial class AlfaVocEntryCollection
    {
        /// <summary>Adds the originals of all entries to <paramref name="aList"/>.</summary>
        public void GetAllOriginals(AlfaStrArray aList)
        {
            aList.AddRange(Keys);
        }
    }
}
