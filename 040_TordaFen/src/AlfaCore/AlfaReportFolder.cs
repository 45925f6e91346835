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

        /// <summary>Adds the reports of this folder and of all its sub-folders to the array.</summary>
        public void GetAllReports(AlfaReportArray aReports)
        {
            for (int i = 0; i < reports.Count; i++)
                aReports.Add(reports[i]);
            for (int i = 0; i < folders.Count; i++)
                folders[i].GetAllReports(aReports);
        }

        /// <summary>Adds this folder and all folders below it to the array.</summary>
        public void GetAllFolders(AlfaReportFolderArray aFolders)
        {
            aFolders.Add(this);
            for (int i = 0; i < folders.Count; i++)
                folders[i].GetAllFolders(aFolders);
        }

        /// <summary>Marks this folder and every report and folder below it as changed, so that the next save stores them all.</summary>
        public void SetChangedRecursive()
        {
            Changed = true;
            for (int i = 0; i < reports.Count; i++)
                reports[i].Changed = true;
            for (int i = 0; i < folders.Count; i++)
                folders[i].SetChangedRecursive();
        }

        /// <summary>Gives the folder's accessibility and visibility to all reports and folders below it.</summary>
        public void PropagateAccessibility()
        {
            for (int i = 0; i < reports.Count; i++)
            {
                reports[i].Accessibility = accessibility;
                reports[i].Visibility = visibility;
            }
            for (int i = 0; i < folders.Count; i++)
            {
                folders[i].Accessibility = accessibility;
                folders[i].Visibility = visibility;
                folders[i].PropagateAccessibility();
            }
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

        /// <summary>
        /// Writes the folder, then its reports, then its sub-folders the same way, one element
        /// after another; each names its folder as its parent, so reading them in this order
        /// rebuilds the tree.
        /// </summary>
        public void WriteXmlWithHierarchy(AlfaXmlWriter writer)
        {
            WriteXml(writer);
            for (int i = 0; i < reports.Count; i++)
                reports[i].WriteXml(writer);
            for (int i = 0; i < folders.Count; i++)
                folders[i].WriteXmlWithHierarchy(writer);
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
