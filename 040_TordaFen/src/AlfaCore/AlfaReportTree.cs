using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The report hierarchy as deduced by the report manager: the folders and reports that have
    /// no parent folder. Sub-folders and reports hang below them (AlfaReportFolder.Folders/Reports).
    /// </summary>
    public class AlfaReportTree
    {
        private readonly AlfaReportFolderArray rootFolders = new AlfaReportFolderArray();
        private readonly AlfaReportArray rootReports = new AlfaReportArray();

        public AlfaReportTree()
        {
        }

        /// <summary>Folders without a parent folder.</summary>
        public AlfaReportFolderArray RootFolders
        {
            get { return rootFolders; }
        }

        /// <summary>Reports without a parent folder.</summary>
        public AlfaReportArray RootReports
        {
            get { return rootReports; }
        }

        /// <summary>Sorts the root level and every folder's content by name.</summary>
        public void Sort()
        {
            rootFolders.SortRecursive();
            rootReports.Sort(delegate (AlfaReport a, AlfaReport b)
            {
                return string.Compare(a.Name, b.Name, System.StringComparison.CurrentCulture);
            });
        }
    }
}
