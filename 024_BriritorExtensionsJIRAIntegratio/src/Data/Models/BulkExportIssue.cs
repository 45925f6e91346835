/*
 * Groups issues for export under one data connection name, in a string-keyed dictionary that
 * starts empty; the setter replaces the whole dictionary, null included.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public class BulkExportIssue
    {
        public string DataConnectionName { get; set; }

        public IDictionary<string,ExportIssue> ExportIssues
        {
            get
            {
                return _exportIssues;
            }
            set
            {
                _exportIssues = value;
            }
        }

        private IDictionary<string, ExportIssue> _exportIssues = new Dictionary<string, ExportIssue>();
    }
}
