/*
 * Bundles one report's export settings: the report's name, display option and report object, the
 * mapping table from report columns to issue fields, and the schema field ids. The mapping table
 * and the field id list start as empty, non-null objects, but their setters accept any value, null
 * included.
 */
using AlfaCore;
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public class BriritorReportExportInfo
    {
        public string ReportName { get; set; }

        public string ReportDisplayOption { get; set; }

        public AlfaReport Report { get;set;}

        public ExportMappingTable MappingTable
        {
            get
            {
                return _mappingTable;
            }
            set
            {
                _mappingTable = value;
            }
        }

        public List<string> CurrentSchemaFieldIds
        {
            get
            {
                return _currentSchemaFieldIds;
            }
            set
            {
                _currentSchemaFieldIds = value;
            }
        }

        public bool IsMappingTableEditable { get; set; }

        private ExportMappingTable _mappingTable = new ExportMappingTable();

        private List<string> _currentSchemaFieldIds = new List<string>();
    }
}
