using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A folder of the report tree (instance of ALFA_REPORT with folder type): it holds reports
    /// and sub-folders, which are filled by the report manager when the tree is built.
    /// </summary>
    public class AlfaReportFolder : AlfaReportBase, IComparable<AlfaReportFolder>, IComparable
    {
        private readonly AlfaReportArray reports = new AlfaReportArray();
        private readonly AlfaReportFolderArray folders = new AlfaReportFolderArray();

        #region construction
        public AlfaReportFolder()
        {
        }

        public AlfaReportFolder(string aName) : base(aName)
        {
        }

        public AlfaReportFolder(AlfaReference aRef) : base(aRef)
        {
        }
        #endregion

        /// <summary>The reports directly in this folder.</summary>
        public AlfaReportArray Reports
        {
            get { return reports; }
        }

        /// <summary>The sub-folders directly in this folder.</summary>
        public AlfaReportFolderArray Folders
        {
            get { return folders; }
        }

        /// <summary>Sorts the reports and sub-folders by name, and the sub-folders' contents in turn.</summary>
        public void SortRecursive()
        {
            reports.Sort(delegate (AlfaReport a, AlfaReport b)
            {
                return string.Compare(a.Name, b.Name, StringComparison.CurrentCulture);
            });
            folders.SortRecursive();
        }

        #region xml
        public override string XmlElementTag
        {
            get { return XMLTAG_FOLDER; }
        }

        public override void ReadXml(XmlReader reader)
        {
            ReadXmlAttributes(reader);
            // A folder carries only attributes; any content is skipped.
            if (!reader.IsEmptyElement)
                reader.Skip();
        }

        public override void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG_FOLDER);
            WriteXmlAttributes(writer);
            writer.WriteEndElement();
        }
        #endregion

        /// <summary>Folders sort by name.</summary>
        public int CompareTo(AlfaReportFolder other)
        {
            return other == null ? 1 : string.Compare(Name, other.Name, StringComparison.CurrentCulture);
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as AlfaReportFolder);
        }
    }
}
