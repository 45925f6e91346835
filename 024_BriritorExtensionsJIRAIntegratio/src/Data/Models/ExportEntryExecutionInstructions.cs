/*
 * Settings for one export run: the data connection, the project and issue type names, a
 * saved-to-database flag, and the primary report's export info plus a list of secondary report
 * infos.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public class ExportEntryExecutionInstructions
    {
        public string DataConnection { get; set; }

        public string ProjectName { get; set; }

        public string IssueTypeName { get; set; }

        public bool IsSavedToDB { get; set; }

        public BriritorReportExportInfo PrimaryBriritorReportExportInfo { get; set; }

        public List<BriritorReportExportInfo> SecondaryBriritorReportsExportInfo
        {
            get
            {
                return _secondaryBriritorReportsExportInfo;
            }
            set
            {
                _secondaryBriritorReportsExportInfo = value;
            }
        }

        /// <summary>
        /// Creates the primary report info up front so it is non-null from the start; the secondary
        /// list also starts empty rather than null.
        /// </summary>
        public ExportEntryExecutionInstructions()
        {
            PrimaryBriritorReportExportInfo = new BriritorReportExportInfo();
            IsSavedToDB = false;
        }
        private List<BriritorReportExportInfo> _secondaryBriritorReportsExportInfo = new List<BriritorReportExportInfo>();
    }
}
