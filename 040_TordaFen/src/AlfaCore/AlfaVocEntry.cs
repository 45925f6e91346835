using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// One text of a vocabulary: the original, its standard and customer translation, and the
    /// bookkeeping stored with it in the vocabulary tables (references, review and implementation
    /// data, and the places where the text was found while scanning).
    /// </summary>
    public class AlfaVocEntry
    {
        public const string XMLTAG = "Entry";

        /// <summary>The original text. A field, so Tr.RescanString can normalise it by ref.</summary>
        public string orig;
        /// <summary>The standard translation.</summary>
        public string trans;
        /// <summary>The customer translation; it wins over the standard one.</summary>
        public string custom;
        /// <summary>Set when the standard translation was produced by an automated translator.</summary>
        public bool auto;

        /// <summary>
        /// Source context (key) to the technical infos found there, comma-separated (value).
        /// </summary>
        private Hashtable sourceContextInfo = new Hashtable();
        private readonly List<VocEntryTechInfo> techInfos = new List<VocEntryTechInfo>();

        public AlfaVocEntry()
        {
        }

        public AlfaVocEntry(string anOriginal)
        {
            orig = anOriginal;
        }

        public string Original { get { return orig ?? string.Empty; } set { orig = value; } }
        public string Translation { get { return trans ?? string.Empty; } set { trans = value; } }
        public string CustomerTranslation { get { return custom ?? string.Empty; } set { custom = value; } }
        public bool AutomatedTranslation { get { return auto; } set { auto = value; } }

        /// <summary>True when a standard or a customer translation is present.</summary>
        public bool IsTranslated
        {
            get { return !string.IsNullOrEmpty(trans) || !string.IsNullOrEmpty(custom); }
        }

        /// <summary>
        /// The translation to show: the customer translation when there is one, else the standard
        /// translation ("" when neither exists).
        /// </summary>
        public string GetTranslation()
        {
            if (!string.IsNullOrEmpty(custom))
                return custom;
            return trans ?? string.Empty;
        }

        /// <summary>Vocabulary source the entry belongs to; set when it is added to a vocabulary.</summary>
        public string Source { get; set; }
        public AlfaReference Reference { get; set; }
        public string InstGuid { get; set; }
        public string HashedId { get; set; }
        public AlfaAccessibility Accessibility { get; set; }
        /// <summary>LCID of the language the original is written in; int.MinValue when unknown.</summary>
        public int OrigCulture { get; set; } = 1033;
        public bool IsMasterOriginal { get; set; }
        public bool Obsolete { get; set; }
        public DateTime ObsoleteDate { get; set; }
        public DateTime CreateDate { get; set; }
        public string ObjectType { get; set; }
        public string ObjectComment { get; set; }
        public string SourceContextDetail { get; set; }
        public string DevOwner { get; set; }
        public AlfaReference Replaces { get; set; }

        public AlfaReference Reviewer { get; set; }
        public DateTime ReviewDate { get; set; }
        public string ReviewComment { get; set; }
        public bool RequiresReviewDiscussion { get; set; }
        public bool RequiresDeveloperReview { get; set; }
        public bool ChangeRequested { get; set; }
        public string ProposedChange { get; set; }
        public string ImplementedChange { get; set; }
        public AlfaReference Implementer { get; set; }
        public DateTime ImplementationDate { get; set; }
        public string ImplementationComment { get; set; }
        public bool AutomaticallyImplemented { get; set; }
        public string ChangesetId { get; set; }
        public string WorkitemId { get; set; }

        /// <summary>The source contexts where the text was found, with their technical infos.</summary>
        public Hashtable SourceContextInfoHash { get { return sourceContextInfo; } }

        /// <summary>The technical infos gathered for this text while scanning.</summary>
        public IList<VocEntryTechInfo> TechInfos { get { return techInfos; } }

        /// <summary>Records a technical info once.</summary>
        public void AdjoinTechInfo(VocEntryTechInfo aTechInfo)
        {
            if (!techInfos.Contains(aTechInfo))
                techInfos.Add(aTechInfo);
        }

        /// <summary>
        /// Records that the text was found in <paramref name="aContext"/> with the given technical
        /// info; a context keeps each technical info once.
        /// </summary>
        public void AdjoinSourceContextAndTechInfo(string aContext, VocEntryTechInfo aTechInfo)
        {
            string key = aContext ?? string.Empty;
            string info = aTechInfo.ToString();
            string current = sourceContextInfo[key] as string;
            if (string.IsNullOrEmpty(current))
            {
                sourceContextInfo[key] = info;
            }
            else if (!current.Split(',').Contains(info))
            {
                sourceContextInfo[key] = current + "," + info;
            }
        }

        /// <summary>Forgets all source contexts and technical infos (before a new scan).</summary>
        public void ClearSourceContextAndTechInfo()
        {
            sourceContextInfo.Clear();
            techInfos.Clear();
        }

        /// <summary>
        /// The source contexts as stored in the database: one "context\ttechinfos" line per
        /// context, ordered by context; "" when there is none.
        /// </summary>
        public string SourceContextInfo()
        {
            if (sourceContextInfo.Count == 0)
                return string.Empty;
            List<string> keys = sourceContextInfo.Keys.Cast<string>().ToList();
            keys.Sort(StringComparer.Ordinal);
            StringBuilder sb = new StringBuilder();
            foreach (string key in keys)
            {
                if (sb.Length > 0)
                    sb.Append('\n');
                sb.Append(Clean(key)).Append('\t').Append(Clean(sourceContextInfo[key] as string));
            }
            return sb.ToString();
        }

        /// <summary>Replaces the source contexts with those of a string made by SourceContextInfo().</summary>
        public void ReadSourceContextInfo(string aText)
        {
            sourceContextInfo.Clear();
            if (string.IsNullOrEmpty(aText))
                return;
            foreach (string line in aText.Split('\n'))
            {
                string l = line.TrimEnd('\r');
                if (l.Length == 0)
                    continue;
                int tab = l.IndexOf('\t');
                if (tab < 0)
                    sourceContextInfo[l] = string.Empty;
                else
                    sourceContextInfo[l.Substring(0, tab)] = l.Substring(tab + 1);
            }
        }

        /// <summary>
        /// Turns single "\n" line breaks of the original and both translations into "\r\n" (the
        /// rule of Tr.RescanString); true when a text changed.
        /// </summary>
        public bool RescanLineBreaks()
        {
            return RescanLineBreaks(ref orig) | RescanLineBreaks(ref trans) | RescanLineBreaks(ref custom);
        }

        private static bool RescanLineBreaks(ref string aText)
        {
            if (string.IsNullOrWhiteSpace(aText))
                return false;
            string tmp = aText.Replace("\n", "\r\n");
            if (tmp.Equals(aText))
                return false;
            aText = tmp.Replace("\r\r", "\r");
            return true;
        }

        private static string Clean(string aText)
        {
            return (aText ?? string.Empty).Replace('\t', ' ').Replace('\n', ' ').Replace("\r", "");
        }

        /// <summary>A copy of the entry, including its source contexts.</summary>
        public AlfaVocEntry Clone()
        {
            AlfaVocEntry copy = (AlfaVocEntry)MemberwiseClone();
            copy.sourceContextInfo = new Hashtable(sourceContextInfo);
            return copy;
        }

        /// <summary>Copies the review, change and implementation data of another entry.</summary>
        public void CopyReviewInfo(AlfaVocEntry anEntry)
        {
            Reviewer = anEntry.Reviewer;
            ReviewDate = anEntry.ReviewDate;
            ReviewComment = anEntry.ReviewComment;
            RequiresReviewDiscussion = anEntry.RequiresReviewDiscussion;
            RequiresDeveloperReview = anEntry.RequiresDeveloperReview;
            ChangeRequested = anEntry.ChangeRequested;
            ProposedChange = anEntry.ProposedChange;
            ImplementedChange = anEntry.ImplementedChange;
            Implementer = anEntry.Implementer;
            ImplementationDate = anEntry.ImplementationDate;
            ImplementationComment = anEntry.ImplementationComment;
            AutomaticallyImplemented = anEntry.AutomaticallyImplemented;
            ChangesetId = anEntry.ChangesetId;
            WorkitemId = anEntry.WorkitemId;
            DevOwner = anEntry.DevOwner;
        }

        /// <summary>
        /// Writes the entry. With <paramref name="bWithReferences"/> the database references are
        /// written too; with <paramref name="bLanguageNeutral"/> dates are written in UTC so they
        /// restore to the same instant in any time zone.
        /// </summary>
        public void PutIntoStream(BinaryWriter aWriter, bool bWithReferences, bool bLanguageNeutral)
        {
            aWriter.Write(bWithReferences);
            aWriter.Write(bLanguageNeutral);
            if (bWithReferences)
            {
                WriteRef(aWriter, Reference);
                WriteStr(aWriter, InstGuid);
                WriteRef(aWriter, Replaces);
                WriteRef(aWriter, Reviewer);
                WriteRef(aWriter, Implementer);
            }
            WriteStr(aWriter, orig);
            WriteStr(aWriter, trans);
            WriteStr(aWriter, custom);
            aWriter.Write(auto);
            WriteStr(aWriter, HashedId);
            aWriter.Write(Accessibility.ToString());
            aWriter.Write(OrigCulture);
            aWriter.Write(IsMasterOriginal);
            aWriter.Write(Obsolete);
            WriteDate(aWriter, ObsoleteDate, bLanguageNeutral);
            WriteDate(aWriter, CreateDate, bLanguageNeutral);
            WriteStr(aWriter, ObjectType);
            WriteStr(aWriter, ObjectComment);
            WriteStr(aWriter, SourceContextInfo());
            WriteStr(aWriter, SourceContextDetail);
            WriteStr(aWriter, DevOwner);
            WriteDate(aWriter, ReviewDate, bLanguageNeutral);
            WriteStr(aWriter, ReviewComment);
            aWriter.Write(RequiresReviewDiscussion);
            aWriter.Write(RequiresDeveloperReview);
            aWriter.Write(ChangeRequested);
            WriteStr(aWriter, ProposedChange);
            WriteStr(aWriter, ImplementedChange);
            WriteDate(aWriter, ImplementationDate, bLanguageNeutral);
            WriteStr(aWriter, ImplementationComment);
            aWriter.Write(AutomaticallyImplemented);
            WriteStr(aWriter, ChangesetId);
            WriteStr(aWriter, WorkitemId);
        }

        /// <summary>Reads an entry written by PutIntoStream.</summary>
        public void GetFromStream(BinaryReader aReader)
        {
            bool bWithReferences = aReader.ReadBoolean();
            bool bLanguageNeutral = aReader.ReadBoolean();
            if (bWithReferences)
            {
                Reference = ReadRef(aReader);
                InstGuid = aReader.ReadString();
                Replaces = ReadRef(aReader);
                Reviewer = ReadRef(aReader);
                Implementer = ReadRef(aReader);
            }
            orig = aReader.ReadString();
            trans = aReader.ReadString();
            custom = aReader.ReadString();
            auto = aReader.ReadBoolean();
            HashedId = aReader.ReadString();
            Accessibility = AccessibilityUtils.Parse(aReader.ReadString());
            OrigCulture = aReader.ReadInt32();
            IsMasterOriginal = aReader.ReadBoolean();
            Obsolete = aReader.ReadBoolean();
            ObsoleteDate = ReadDate(aReader, bLanguageNeutral);
            CreateDate = ReadDate(aReader, bLanguageNeutral);
            ObjectType = aReader.ReadString();
            ObjectComment = aReader.ReadString();
            ReadSourceContextInfo(aReader.ReadString());
            SourceContextDetail = aReader.ReadString();
            DevOwner = aReader.ReadString();
            ReviewDate = ReadDate(aReader, bLanguageNeutral);
            ReviewComment = aReader.ReadString();
            RequiresReviewDiscussion = aReader.ReadBoolean();
            RequiresDeveloperReview = aReader.ReadBoolean();
            ChangeRequested = aReader.ReadBoolean();
            ProposedChange = aReader.ReadString();
            ImplementedChange = aReader.ReadString();
            ImplementationDate = ReadDate(aReader, bLanguageNeutral);
            ImplementationComment = aReader.ReadString();
            AutomaticallyImplemented = aReader.ReadBoolean();
            ChangesetId = aReader.ReadString();
            WorkitemId = aReader.ReadString();
        }

        internal static void WriteStr(BinaryWriter aWriter, string aText)
        {
            aWriter.Write(aText ?? string.Empty);
        }

        internal static void WriteRef(BinaryWriter aWriter, AlfaReference aRef)
        {
            aWriter.Write(AlfaReference.IsNullOrEmpty(aRef) ? string.Empty : aRef.ToString());
        }

        internal static AlfaReference ReadRef(BinaryReader aReader)
        {
            string text = aReader.ReadString();
            return AlfaReference.IsNullOrEmpty(text) ? null : new AlfaReference(text);
        }

        internal static void WriteDate(BinaryWriter aWriter, DateTime aDate, bool bUtc)
        {
            if (bUtc && aDate != DateTime.MinValue && aDate != DateTime.MaxValue)
                aDate = aDate.ToUniversalTime();
            aWriter.Write(aDate.Ticks);
        }

        internal static DateTime ReadDate(BinaryReader aReader, bool bUtc)
        {
            DateTime date = new DateTime(aReader.ReadInt64());
            if (bUtc && date != DateTime.MinValue && date != DateTime.MaxValue)
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
            return date;
        }

        /// <summary>Writes the texts and the main bookkeeping as an "Entry" element.</summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("Original", Original);
            if (!string.IsNullOrEmpty(trans))
                writer.WriteAttributeString("Translation", trans);
            if (!string.IsNullOrEmpty(custom))
                writer.WriteAttributeString("CustomerTranslation", custom);
            if (auto)
                writer.WriteAttributeString("Automated", XmlConvert.ToString(auto));
            if (!string.IsNullOrEmpty(HashedId))
                writer.WriteAttributeString("HashedId", HashedId);
            writer.WriteAttributeString("Accessibility", Accessibility.ToString());
            writer.WriteAttributeString("OrigCulture", XmlConvert.ToString(OrigCulture));
            if (Obsolete)
                writer.WriteAttributeString("Obsolete", XmlConvert.ToString(Obsolete));
            if (IsMasterOriginal)
                writer.WriteAttributeString("IsMasterOriginal", XmlConvert.ToString(IsMasterOriginal));
            if (!string.IsNullOrEmpty(ObjectType))
                writer.WriteAttributeString("ObjectType", ObjectType);
            if (!string.IsNullOrEmpty(ObjectComment))
                writer.WriteAttributeString("ObjectComment", ObjectComment);
            string scInfo = SourceContextInfo();
            if (scInfo.Length > 0)
                writer.WriteAttributeString("SourceContext", scInfo);
            if (CreateDate != DateTime.MinValue)
                writer.WriteAttributeString("CreateDate", XmlConvert.ToString(CreateDate, XmlDateTimeSerializationMode.Unspecified));
            writer.WriteEndElement();
        }

        /// <summary>Reads the attributes of an "Entry" element written by WriteXml.</summary>
        public void ReadXml(XmlReader reader)
        {
            orig = reader.GetAttribute("Original") ?? string.Empty;
            trans = reader.GetAttribute("Translation");
            custom = reader.GetAttribute("CustomerTranslation");
            string s = reader.GetAttribute("Automated");
            auto = !string.IsNullOrEmpty(s) && XmlConvert.ToBoolean(s);
            HashedId = reader.GetAttribute("HashedId");
            s = reader.GetAttribute("Accessibility");
            if (!string.IsNullOrEmpty(s))
                Accessibility = AccessibilityUtils.Parse(s);
            s = reader.GetAttribute("OrigCulture");
            if (!string.IsNullOrEmpty(s))
                OrigCulture = XmlConvert.ToInt32(s);
            s = reader.GetAttribute("Obsolete");
            Obsolete = !string.IsNullOrEmpty(s) && XmlConvert.ToBoolean(s);
            s = reader.GetAttribute("IsMasterOriginal");
            IsMasterOriginal = !string.IsNullOrEmpty(s) && XmlConvert.ToBoolean(s);
            ObjectType = reader.GetAttribute("ObjectType");
            ObjectComment = reader.GetAttribute("ObjectComment");
            ReadSourceContextInfo(reader.GetAttribute("SourceContext"));
            s = reader.GetAttribute("CreateDate");
            if (!string.IsNullOrEmpty(s))
                CreateDate = XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.Unspecified);
        }

        public override string ToString()
        {
            return Original;
        }
    }
}
