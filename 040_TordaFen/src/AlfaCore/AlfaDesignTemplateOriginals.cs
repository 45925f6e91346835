/*
 * Keeps a list of design-template originals, one record per class, field and member, and saves it
 * to or loads it from an XML file with one Entry element per record. WriteXml and ReadXml use the
 * same attribute names. Dates are written only when set, so an unset date reads back as the
 * field's constructor default. UpdateReferences merges this list with a second list keyed by
 * Identifier, taking the reference, dates and, when newer, the original text and review data from
 * it, then appends that list's unmatched entries. AlfaDesignTemplateOriginal holds one record and
 * can take in a newer copy of itself through UpdateOriginalEntry.
 */
using System.Xml;
using System.IO;
using System.Collections.Generic;

using QuanoLix;

namespace AlfaCore
{
    public class AlfaDesignTemplateOriginals : IAlfaXmlSerializable
    {
        /// <summary>
        /// Backing list in insertion order; Identifier is not checked for duplicates on Add or on
        /// load.
        /// </summary>
        List<AlfaDesignTemplateOriginal> entries = new List<AlfaDesignTemplateOriginal>();

		public const string XMLTAG = "AlfaDesignTemplateOriginals";

		public string XmlElementTag { get { return XMLTAG; } }

        public void Clear()
        {
            entries.Clear();
        }
        /// <summary>
        /// Returns the live list, not a copy, so callers that add or remove through it change this
        /// object directly.
        /// </summary>
        public List<AlfaDesignTemplateOriginal> Entries { get { return entries; } }
        public int Count { get { return entries.Count; } }

        public AlfaDesignTemplateOriginals()
        {
            entries = new List<AlfaDesignTemplateOriginal>();
        }
        public void Add(AlfaDesignTemplateOriginal entry)
        {
            entries.Add(entry);
        }

		/// <summary>
		/// Writes a complete document: declaration, the writer's own comment, the XMLTAG element,
		/// then the end. The finally block closes the file even if writing throws part way through.
		/// </summary>
		public void WriteXml(string aFileName)
		{
			AlfaXmlWriter writer = null;
			try
			{
                // UTF8Encoding(false) means the file is written without a byte order mark.
                writer = new AlfaXmlWriter(aFileName, new System.Text.UTF8Encoding(false));
                writer.WriteStartDocument();
                writer.WriteBriritorComment();
                WriteXml(writer);
                writer.WriteEndDocument();
            }
			finally
			{
				if (writer != null)
					writer.Close();
			}
		}

        /// <summary>
        /// Writes only the XMLTAG element and its children, so it can be embedded in a larger
        /// document written by the caller.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(AlfaDesignTemplateOriginals.XMLTAG);
            for (int i = 0; i < entries.Count; i++)
            {
                writer.WriteStartElement("Entry");

                writer.WriteAttributeString("ClassName", entries[i].ClassName);
                writer.WriteAttributeString("FieldName", entries[i].FieldName);
                writer.WriteAttributeString("MemberName", entries[i].MemberName);
                writer.WriteAttributeString("Identifier", entries[i].Identifier);

                // A date equal to DateTime.MinValue counts as unset and produces no attribute.
                // XmlDateTimeSerializationMode.Unspecified writes the date without any time zone
                // offset.
                if (entries[i].CreateDate != default(System.DateTime) && entries[i].CreateDate != System.DateTime.MinValue)
                {
                    writer.WriteAttributeString("CreateDate", XmlConvert.ToString(entries[i].CreateDate, XmlDateTimeSerializationMode.Unspecified));
                }
                if (entries[i].LastUpdate != default(System.DateTime) && entries[i].LastUpdate != System.DateTime.MinValue)
                {
                    writer.WriteAttributeString("LastUpdate", XmlConvert.ToString(entries[i].LastUpdate, XmlDateTimeSerializationMode.Unspecified));
                }

                if (!string.IsNullOrEmpty(entries[i].Original))
                    writer.WriteAttributeString("Original", entries[i].Original);
                
                // Both flags are always written, as "true" or "false", even when they are false.
                writer.WriteAttributeString("RequiresDiscussion", XmlConvert.ToString(entries[i].RequiresDiscussion));
                writer.WriteAttributeString("Obsolete", XmlConvert.ToString(entries[i].Obsolete));

                if (entries[i].ObsoleteDate != default(System.DateTime) && entries[i].ObsoleteDate != System.DateTime.MinValue)
                {
                    writer.WriteAttributeString("ObsoleteDate", XmlConvert.ToString(entries[i].ObsoleteDate, XmlDateTimeSerializationMode.Unspecified));
                }
                if (!string.IsNullOrEmpty(entries[i].Comments))
                    writer.WriteAttributeString("Comments", entries[i].Comments);
                // Refstr, TechInfo and Accessibility are never written, so they are not kept
                // across a save and load.
                if (!AlfaReference.IsNullOrEmpty(entries[i].Reviewer))
                    writer.WriteAttributeString("Reviewer", entries[i].Reviewer.ToString());
                if (!string.IsNullOrEmpty(entries[i].LastOriginal))
                    writer.WriteAttributeString("LastOriginal", entries[i].LastOriginal);
                if (!string.IsNullOrEmpty(entries[i].CS_FileName))
                    writer.WriteAttributeString("CS_FileName", entries[i].CS_FileName);

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

		/// <summary>
		/// Opens the file read-only and hands the reader to the overload below, which starts before
		/// any node.
		/// </summary>
		public void ReadXml(string aFileName)
        {
            XmlTextReader xtr = null;
            try
            {
                FileInfo fileInfo = new FileInfo(aFileName);
                xtr = new XmlTextReader(fileInfo.OpenRead());
                // With no resolver, DTDs or other external resources named in the file are not
                // fetched.
                xtr.XmlResolver = null;
                ReadXml(xtr);
            }
            finally
            {
                if (xtr != null) xtr.Close();
            }
        }
        /// <summary>
        /// Clears the list first, so a load replaces the contents instead of adding to them. It
        /// reads until the closing XMLTAG element, or to the end of input if that element never
        /// closes.
        /// </summary>
        public  void ReadXml(XmlReader reader)
        {
            entries.Clear();

            // A self-closing XMLTAG element leaves the list empty.
            if (reader.IsEmptyElement == true) return;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == AlfaDesignTemplateOriginals.XMLTAG) return;

                // Any node named Entry is read for attributes. A missing ClassName, FieldName,
                // MemberName or Identifier makes that field null rather than "".
                if (reader.Name == "Entry")
                {
                    AlfaDesignTemplateOriginal dt = new AlfaDesignTemplateOriginal();

                    dt.ClassName = reader.GetAttribute("ClassName");
                    dt.FieldName = reader.GetAttribute("FieldName");
                    dt.MemberName = reader.GetAttribute("MemberName");
                    dt.Identifier = reader.GetAttribute("Identifier");

                    // A missing or empty date keeps the constructor default: Now for CreateDate,
                    // MinValue for the others. A malformed date throws out of the load.
                    string attrVal = reader.GetAttribute("CreateDate");
                    if (!string.IsNullOrEmpty(attrVal))
                    {
                        dt.CreateDate = XmlConvert.ToDateTime(attrVal, XmlDateTimeSerializationMode.Unspecified);
                    }
                    attrVal = reader.GetAttribute("LastUpdate");
                    if (!string.IsNullOrEmpty(attrVal))
                    {
                        dt.LastUpdate = XmlConvert.ToDateTime(attrVal, XmlDateTimeSerializationMode.Unspecified);
                    }
                    string origVal = reader.GetAttribute("Original");
                    if (!string.IsNullOrWhiteSpace(origVal))
                   {
                        dt.Original = origVal;
                    }
                    string commVal = reader.GetAttribute("Comments");
                    if (!string.IsNullOrWhiteSpace(commVal))
                    {
                        dt.Comments = commVal;
                    }
                    // An unparsable flag such as "yes" is ignored and leaves the flag false,
                    // because XmlConvert.ToBoolean accepts only true, false, 1 and 0.
                    string reqDiscVal = reader.GetAttribute("RequiresDiscussion");
                    if (!string.IsNullOrWhiteSpace(reqDiscVal))
                    {
                        try
                        {
                            dt.RequiresDiscussion = XmlConvert.ToBoolean(reqDiscVal);
                        }
                        catch (System.Exception) { }
                    }
                    string obsoleteVal = reader.GetAttribute("Obsolete");
                    if (!string.IsNullOrWhiteSpace(obsoleteVal))
                    {
                        try
                        {
                            dt.Obsolete = XmlConvert.ToBoolean(obsoleteVal);
                        }
                        catch (System.Exception) { }
                    }
                    attrVal = reader.GetAttribute("ObsoleteDate");
                    if (!string.IsNullOrEmpty(attrVal))
                    {
                        dt.ObsoleteDate = XmlConvert.ToDateTime(attrVal, XmlDateTimeSerializationMode.Unspecified);
                    }
                    // A Reviewer string that AlfaReference cannot parse is dropped, and Reviewer
                    // stays Empty.
                    string reviewerString = reader.GetAttribute("Reviewer");
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(reviewerString))
                        {
                            dt.Reviewer = new AlfaReference(reviewerString);
                        }
                    }
                    catch (System.Exception) { }

                    string cs_FileName = reader.GetAttribute("CS_FileName");
                    if (!string.IsNullOrWhiteSpace(cs_FileName))
                    {
                        dt.CS_FileName = cs_FileName;
                    }
                    string origValue = reader.GetAttribute("LastOriginal");
                    if (!string.IsNullOrWhiteSpace(origValue))
                    {
                        dt.LastOriginal = origValue;
                    }
                    entries.Add(dt);
                }
            }
        }

        /// <summary>
        /// Appends every entry of aDT whose Identifier is not yet in this list. The same objects
        /// are added, so both lists then share them.
        /// </summary>
        private void AddDBEntries(AlfaDesignTemplateOriginals aDT)
        {
            if (aDT != null && aDT.Entries != null)
            {
                List<AlfaDesignTemplateOriginal> diskEntries = aDT.Entries;
                for (int i = 0; i < diskEntries.Count; i++)
                {
                    AlfaDesignTemplateOriginal cur = diskEntries[i];
                    var found = Entries.Find(e => e.Identifier == cur.Identifier );
                    if (found == null)
                        Entries.Add(cur);
                }
            }
        }
        /// <summary>
        /// Merges by Identifier. Matched entries always take Refstr and CreateDate from aDBList.
        /// They take Original, LastOriginal, LastUpdate and review data only when the aDBList copy
        /// has a later LastUpdate. When bSaveReviewInfo is false, Reviewer, Comments and
        /// RequiresDiscussion come from aDBList either way. Unmatched entries lose Refstr, and also
        /// their review data unless bSaveReviewInfo is true. A null aDBList therefore treats every
        /// entry as unmatched.
        /// </summary>
        public void UpdateReferences(AlfaDesignTemplateOriginals aDBList, bool bSaveReviewInfo = false)
        {
            for (int i = 0; i < Entries.Count; i++)
            {
                AlfaDesignTemplateOriginal cur = Entries[i];
                AlfaDesignTemplateOriginal dbEntry = null;

                if (aDBList != null)
                {
                    dbEntry = aDBList.Entries.Find(e => e.Identifier == cur.Identifier);
                }
                if (dbEntry != null)
                {
                    cur.Refstr = dbEntry.Refstr;
                    cur.CreateDate = dbEntry.CreateDate;
                    // The aDBList date may itself be unset, so the entry falls back to the current
                    // time instead of keeping MinValue.
                    if(cur.CreateDate == System.DateTime.MinValue || cur.CreateDate== default(System.DateTime))
                    {
                        cur.CreateDate = System.DateTime.Now;
                    }
                    if (cur.LastUpdate < dbEntry.LastUpdate)
                    {
                        cur.LastOriginal = dbEntry.LastOriginal;
                        cur.Original = dbEntry.Original;
                        cur.LastUpdate = dbEntry.LastUpdate;
                        cur.Reviewer = dbEntry.Reviewer;
                        cur.Comments = dbEntry.Comments;
                        cur.RequiresDiscussion = dbEntry.RequiresDiscussion;
                    }
                    // Without review saving, the review fields follow aDBList even when its
                    // LastUpdate is older, which overrides any review edits made in this list.
                    if (!bSaveReviewInfo)
                    {
                        cur.Reviewer = dbEntry.Reviewer;
                        cur.Comments = dbEntry.Comments;
                        cur.RequiresDiscussion = dbEntry.RequiresDiscussion;
                    }
                }
                else
                {
                    cur.Refstr = null;
                    if (cur.CreateDate == System.DateTime.MinValue || cur.CreateDate == default(System.DateTime))
                    {
                        cur.CreateDate = System.DateTime.Now;
                    }
                    if (!bSaveReviewInfo)
                    {
                        cur.Reviewer = null;
                        cur.Comments = "";
                        cur.RequiresDiscussion = false;
                    }
                }
            }
            // Runs after the loop, so the appended entries are not themselves updated above.
            AddDBEntries(aDBList);
        }
    }

    /// <summary>
    /// One record. Identifier is the key used for matching, and LastUpdate equal to MinValue means
    /// the record was never updated.
    /// </summary>
    public class AlfaDesignTemplateOriginal
    {
        public bool RequiresDiscussion;
        public bool Obsolete;
        public string ClassName = "";
        public string MemberName = "";
        public string FieldName = "";
        public string Identifier = "";
        public AlfaReference Refstr = AlfaReference.Empty;
        public string Original = "";
        public string LastOriginal = "";
        /// <summary>
        /// CreateDate defaults to the time of construction, so a record read without a CreateDate
        /// attribute gets the load time.
        /// </summary>
        public System.DateTime CreateDate = System.DateTime.Now;
        public System.DateTime LastUpdate = System.DateTime.MinValue;
        public AlfaReference Reviewer = AlfaReference.Empty;
        public string Comments = "";
        public string CS_FileName = "";
        public System.DateTime ObsoleteDate = System.DateTime.MinValue;
        public VocEntryTechInfo TechInfo = VocEntryTechInfo.DesignTemplates;
        public AlfaAccessibility Accessibility = AlfaAccessibility.DesignTemplates;

        public AlfaDesignTemplateOriginal() { }
        /// <summary>
        /// Builds Identifier by joining the three names with three underscores each, for example
        /// "A", "B", "C" gives "A___B___C". Original and LastOriginal both start as aValue.
        /// </summary>
        public AlfaDesignTemplateOriginal(string aClassName, string aFieldName, string aMemberName, string aValue, string fileName)
        {
            ClassName = aClassName;
            FieldName = aFieldName;
            MemberName = aMemberName;
            Identifier = aClassName + "___" + aFieldName + "___" + aMemberName;
            Original = aValue;
            LastOriginal = aValue;
            CS_FileName = fileName;
        }
        /// <summary>
        /// Always copies the file name and the obsolete state from newEntry. It copies content only
        /// in one of two cases, and neither case copies both CreateDate and LastUpdate.
        /// </summary>
        public void UpdateOriginalEntry(AlfaDesignTemplateOriginal newEntry)
        {
            if (newEntry == null)
                return;
            try
            {
                this.CS_FileName = newEntry.CS_FileName;
                this.Obsolete = newEntry.Obsolete;
                this.ObsoleteDate = newEntry.ObsoleteDate;
                // When this record was never updated and its Original differs, it takes newEntry's
                // text, CreateDate and review data but keeps LastUpdate at MinValue.
                if ((this.LastUpdate == default(System.DateTime) || this.LastUpdate == System.DateTime.MinValue) && this.Original != newEntry.Original)
                {
                    this.Original = newEntry.Original;
                    this.LastOriginal = newEntry.LastOriginal;
                    this.CreateDate = newEntry.CreateDate;
                    this.Comments = newEntry.Comments;
                    this.RequiresDiscussion = newEntry.RequiresDiscussion;
                    this.Reviewer = newEntry.Reviewer;
                }
                else if(this.LastUpdate < newEntry.LastUpdate )
                {
                    this.LastUpdate = newEntry.LastUpdate;
                    this.Original = newEntry.Original;
                    this.LastOriginal = newEntry.LastOriginal;
                    this.Comments = newEntry.Comments;
                    this.RequiresDiscussion = newEntry.RequiresDiscussion;
                    this.Reviewer = newEntry.Reviewer;
                }
            }
            catch (System.Exception) { }
        }
    }
}
