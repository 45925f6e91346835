/*
 * Builds empty presentation data sets for the extension's grids: report mapping, parameters,
 * response mapping and resource filters. Each builder adds typed columns, then attaches an
 * AlfaDataSetInfo whose column entries carry headers translated with Tr() from the matching column
 * descriptor class. Those entries point back to the data columns by index. Two builders take an
 * optional list of names whose columns are hidden on top of the built-in visibility. No rows are
 * added, so callers fill the returned sets.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.APIIntegration;
using Briritor.Extensions.Helpers;
using static Briritor.Extensions.AzureDevOpsInterface.ADOResources;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    public class DataSetManager
    {
        /// <summary>
        /// Creates the tree-shaped mapping set with fourteen columns. Only ParameterCaption,
        /// ParameterType, Mandatory, ParameterDefaultValue and ReportColumn stay visible, the other
        /// eight column entries are hidden, and Extension gets no column entry at all.
        /// </summary>
        public static AlfaDataSet CreateReportMappingPresentationDataSet(List<string> columnNames = null)
        {
            var dsm = new AlfaDataSet();
            dsm.IsTree = true;
            dsm.AddColumn("ParameterName", AlfaValueType.String);
            dsm.AddColumn("ParameterCaption", AlfaValueType.String);
            dsm.AddColumn("ParameterType", AlfaValueType.String);
            dsm.AddColumn("Mandatory", AlfaValueType.Boolean);
            dsm.AddColumn("ParameterDefaultValue", AlfaValueType.String);
            dsm.AddColumn("ReportColumn", AlfaValueType.String);
            dsm.AddColumn("SecondaryReport", AlfaValueType.Reference);
            dsm.AddColumn("PrimaryReportColumn", AlfaValueType.String);
            dsm.AddColumn("SecondaryReportColumn", AlfaValueType.String);
            dsm.AddColumn("Path", AlfaValueType.String);
            dsm.AddColumn("PrimaryReport", AlfaValueType.Reference);
            dsm.AddColumn("SchemaType", AlfaValueType.String);
            dsm.AddColumn("RowType", AlfaValueType.String);
            dsm.AddColumn("Extension", AlfaValueType.String);

            dsm.Info = new AlfaDataSetInfo();
            // Indexes are looked up by name with GetColIndex, so the order of the AddColumn calls
            // above can change without misaligning headers.
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.ParameterName.Header.Tr(), dsm.GetColIndex("ParameterName")).IsVisible = false;
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.ParameterCaption.Header.Tr(), dsm.GetColIndex("ParameterCaption"));
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.ParameterType.Header.Tr(), dsm.GetColIndex("ParameterType"));
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.Mandatory.Header.Tr(), dsm.GetColIndex("Mandatory"));
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.ParameterDefaultValue.Header.Tr(), dsm.GetColIndex("ParameterDefaultValue"));
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.ReportColumn.Header.Tr(), dsm.GetColIndex("ReportColumn"));
            AlfaDataSetColInfo colSecondaryReport = dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.SecondaryReport.Header.Tr(), dsm.GetColIndex("SecondaryReport"));
            // SecondaryReport is a reference column, and TypeAhead sets how its choices are
            // offered while editing, even though the column starts hidden.
            colSecondaryReport.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.TypeAhead;
            colSecondaryReport.IsVisible = false;
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.PrimaryReportColumn.Header.Tr(), dsm.GetColIndex("PrimaryReportColumn")).IsVisible = false;
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.SecondaryReportColumn.Header.Tr(), dsm.GetColIndex("SecondaryReportColumn")).IsVisible = false;
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.Path.Header.Tr(), dsm.GetColIndex("Path")).IsVisible = false;
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.PrimaryReport.Header.Tr(), dsm.GetColIndex("PrimaryReport")).IsVisible = false;
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.SchemaType.Header.Tr(), dsm.GetColIndex("SchemaType")).IsVisible = false;
            dsm.Info.CreateColInfo(ADOExportReportMappingDSColumn.RowType.Header.Tr(), dsm.GetColIndex("RowType")).IsVisible = false;

            // A name is hidden only when column info exists for it, so unknown names are skipped.
            // A null or empty list keeps the defaults, and the list can only hide columns, never
            // show hidden ones.
            if (columnNames != null && columnNames.Count > 0)
            {
                foreach (string columnName in columnNames)
                {
                    if (dsm.GetColInfo(columnName) != null)
                    {
                        dsm.GetColInfo(columnName).IsVisible = false;
                    }
                }
            }

            return dsm;
        }

        /// <summary>
        /// Creates the flat parameter set with seven columns, all visible unless named in
        /// columnNames.
        /// </summary>
        public static AlfaDataSet CreateParameterPresentationDataSet(List<string> columnNames = null)
        {
            var dsm = new AlfaDataSet();
            dsm.AddColumn("ParameterName", AlfaValueType.String);
            dsm.AddColumn("ParameterType", AlfaValueType.String);
            dsm.AddColumn("Mandatory", AlfaValueType.Boolean);
            dsm.AddColumn("ParameterDefaultValue", AlfaValueType.String);
            dsm.AddColumn("ParameterValue", AlfaValueType.String);
            dsm.AddColumn("ReportColumn", AlfaValueType.String);
            dsm.AddColumn("ClassProperty", AlfaValueType.String);

            dsm.Info = new AlfaDataSetInfo();
            // The first six entries use fixed indexes 0 to 5, which match the AddColumn order
            // above. Inserting or reordering a column there would shift these headers onto the
            // wrong data, while ClassProperty is found by name.
            dsm.Info.CreateColInfo(ParameterDataSetColumn.ParameterName.Header.Tr(), 0);
            dsm.Info.CreateColInfo(ParameterDataSetColumn.ParameterType.Header.Tr(), 1);
            dsm.Info.CreateColInfo(ParameterDataSetColumn.Mandatory.Header.Tr(), 2);
            dsm.Info.CreateColInfo(ParameterDataSetColumn.ParameterDefaultValue.Header.Tr(), 3);
            dsm.Info.CreateColInfo(ParameterDataSetColumn.ParameterValue.Header.Tr(), 4);
            dsm.Info.CreateColInfo(ParameterDataSetColumn.ParameterReportColumn.Header.Tr(), 5);
            dsm.Info.CreateColInfo(ParameterDataSetColumn.ClassPropertyColumn.Header.Tr(), dsm.GetColIndex("ClassProperty"));

            // Each listed name is expected to have column info in this set, because the result of
            // GetColInfo is used directly.
            if (columnNames != null && columnNames.Count > 0)
            {
                foreach (string columnName in columnNames)
                {
                    dsm.GetColInfo(columnName).IsVisible = false;
                }
            }

            return dsm;
        }

        /// <summary>
        /// Creates a two-column set that pairs ParameterName with ClassProperty.
        /// </summary>
        public static AlfaDataSet CreateResponseMapPresentationDataSet()
        {
            var dsm = new AlfaDataSet();
            dsm.AddColumn("ParameterName", AlfaValueType.String);
            dsm.AddColumn("ClassProperty", AlfaValueType.String);


            dsm.Info = new AlfaDataSetInfo();
            dsm.Info.CreateColInfo(ResponseMapDataSetColumn.ParameterName.Header.Tr(), dsm.GetColIndex("ParameterName"));
            // ClassProperty is made editable by setting ReadOnly to false, while ParameterName
            // keeps the default setting.
            dsm.Info.CreateColInfo(ResponseMapDataSetColumn.ClassProperty.Header.Tr(), dsm.GetColIndex("ClassProperty")).ReadOnly = false;
            return dsm;
        }

        /// <summary>
        /// Creates a two-column set of resource name and input type, with headers at the fixed
        /// indexes 0 and 1 that match the AddColumn order.
        /// </summary>
        public static AlfaDataSet CreateResourceFilterDataSet()
        {
            var dsm = new AlfaDataSet();
            dsm.AddColumn("ResourceName", AlfaValueType.String);
            dsm.AddColumn("InputType", AlfaValueType.String);

            dsm.Info = new AlfaDataSetInfo();
            dsm.Info.CreateColInfo(ResourceFilterDataSetColumn.ResourceName.Header.Tr(), 0);
            dsm.Info.CreateColInfo(ResourceFilterDataSetColumn.InputType.Header.Tr(), 1);
            return dsm;
        }
    }
}
