/*
 * Holds the rows that map target issue fields to report columns for one export and resolves a
 * field name to its mapped column. Each row carries the field's id, name, data type, integration
 * status, its create and update requirements as strings, and its compatible data types.
 */
using Briritor.Extensions.JIRAIntegration.UIHandlers;
using QuanoLix;
using AlfaCore;
using ITPlanSolution;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public class ExportMappingTable
    {
        /// <summary>
        /// Read-only property over a list that starts empty, so rows are added to or removed from
        /// that list in place.
        /// </summary>
        public List<ExportMappingTableRow> Rows { get { return _rows; } }

        /// <summary>
        /// Finds the first row whose FieldName equals fieldName exactly. If none matches and the
        /// name contains Constants.ExportMappingTableFields.Issue, every "JIRA " is removed and the
        /// search repeats, so a name "JIRA X" can then match a row named "X". Returns null when
        /// neither search finds a row; otherwise it returns that row's column name, which may
        /// itself be null.
        /// </summary>
        public string GetMappedReportColumnByFieldName(string fieldName)
        {
            var Row = _rows.Find(x => x.FieldName.Equals(fieldName));
            if (Row == null && fieldName.Contains(Constants.ExportMappingTableFields.Issue))
            {
                fieldName = fieldName.Replace("JIRA ", "");
                Row = _rows.Find(x => x.FieldName.Equals(fieldName));
            }
            return Row == null ? null : Row.BriritorReportColumnName;
        }

        private List<ExportMappingTableRow> _rows = new List<ExportMappingTableRow>();
    }

    public class ExportMappingTableRow
    {
        public string FieldId { get; set; }

        public string FieldName { get; set; }

        public string SourceFieldPropertyName { get; set; }

        public string FieldDataTypeName { get; set; }

        public string FieldDataTypeCaption { get; set; }

        public FieldIntegrationStatus FieldIntegrationStatus { get; set; }

        public string RequiredForCreate { get; set; }

        public string RequiredForUpdate { get; set; }

        public string CompatibleBriritorDataTypes { get; set; }

        public string BriritorReportColumnName { get; set; }

        /// <summary>
        /// FieldName, CompatibleBriritorDataTypes, FieldDataTypeCaption and BriritorReportColumnName
        /// are left null. Only the members set here start as empty strings.
        /// </summary>
        public ExportMappingTableRow()
        {
            FieldId = string.Empty;
            FieldDataTypeName = string.Empty;
            FieldIntegrationStatus = FieldIntegrationStatus.None;
            RequiredForCreate = string.Empty;
            RequiredForUpdate = string.Empty;
            SourceFieldPropertyName = string.Empty;
        }
    }
}
