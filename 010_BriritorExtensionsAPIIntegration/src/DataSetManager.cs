/*
 * Builds the AlfaDataSet tables used by the API integration editors and pick lists. Each
 * DataSetManager factory first adds typed columns, then attaches an AlfaDataSetInfo whose column
 * entries carry a translated header, a visibility setting and an editability setting. Column
 * entries are located with GetColIndex on the names just added, so in every factory all AddColumn
 * calls come before the info is created. MakeVisible is a shared step that sets visibility for a
 * caller-supplied list of column names; two factories call it, and the report mapping factory
 * repeats the same loop inline. The two enum classes build small one-column choice lists from
 * their nested Name and Caption constants, optionally sorted and with a leading blank row.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIIntegration
{
    public class DataSetManager
    {
        /// <summary>
        /// Sets IsVisible to the given flag on every listed column that has column info. Because
        /// visible defaults to false, passing only a list hides those columns. A null or empty list
        /// leaves the dataset untouched, names without column info are skipped without error, and a
        /// duplicate name just writes the same value again. Both callers run it after their column
        /// info is created, so the lookups can find the entries.
        /// </summary>
        public static void MakeVisible(AlfaDataSet ds, List<string> columnNames = null, bool visible = false)
        {
            if (columnNames != null && columnNames.Count > 0)
            {
                foreach (string columnName in columnNames)
                {
                    if (ds.GetColInfo(columnName) != null)
                    {
                        ds.GetColInfo(columnName).IsVisible = visible;
                    }
                }
            }
        }

        /// <summary>
        /// Flat single-column dataset of class names; IsTree is not set here, unlike the editor
        /// datasets below.
        /// </summary>
        public static AlfaDataSet CreateResMapListDataSet(List<string> columnNames = null)
        {
            // Create dataset
            AlfaDataSet ds = new AlfaDataSet();
            // The column is registered under the nameof identifier while the displayed header is
            // the translated Header text; GetColIndex in the info step relies on that identifier,
            // so the two must match.
            ds.AddColumn(nameof(ResponseMapListDataSetColumn.ClassName), AlfaValueType.String, true);            

            // Create in-place edit info
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(ResponseMapListDataSetColumn.ClassName.Header.Tr(), ds.GetColIndex(nameof(ResponseMapListDataSetColumn.ClassName)));
         
            return ds;            
        }

        /// <summary>
        /// Tree dataset for the OpenAPI editor with five columns. Element, Mandatory and Value are
        /// shown, Key and KeyType are hidden, and only Value is explicitly made writable for
        /// in-place editing.
        /// </summary>
        public static AlfaDataSet CreateOpenAPIEditorDataSet(List<string> columnNames = null)
        {
            // Create dataset
            AlfaDataSet ds = new AlfaDataSet();
            ds.IsTree = true;
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.Element), AlfaValueType.String, true);
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.Mandatory), AlfaValueType.Boolean, true);
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.Value), AlfaValueType.String, true);
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.Key), AlfaValueType.String, true);
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.KeyType), AlfaValueType.String, true);

            // Create in-place edit info
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(OpenAPIEditorDataSetColumn.Element.Header.Tr(), ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.Element)));
            ds.Info.CreateColInfo(OpenAPIEditorDataSetColumn.Mandatory.Header.Tr(), ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.Mandatory)));
            // Value is the one cell in this layout marked ReadOnly = false, so it is where the
            // user enters data.
            ds.Info.CreateColInfo(OpenAPIEditorDataSetColumn.Value.Header.Tr(), ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.Value))).ReadOnly = false;
            // Key and KeyType get column info like the others but are hidden, so rows can carry
            // them without displaying them.
            ds.Info.CreateColInfo(OpenAPIEditorDataSetColumn.Key.Header.Tr(), ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.Key))).IsVisible = false;
            ds.Info.CreateColInfo(OpenAPIEditorDataSetColumn.KeyType.Header.Tr(), ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.KeyType))).IsVisible = false;

            return ds;
        }

        /// <summary>
        /// Same five columns and settings as CreateOpenAPIEditorDataSet, plus three string paging
        /// columns, PageStart, PageSize and PageToken, which are left visible with default column
        /// info.
        /// </summary>
        public static AlfaDataSet CreateOpenAPIEditorDataSet1(List<string> columnNames = null)
        {
            // Create dataset
            AlfaDataSet ds = new AlfaDataSet();
            ds.IsTree = true;
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.Element), AlfaValueType.String, true);
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.Mandatory), AlfaValueType.Boolean, true);
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.Value), AlfaValueType.String, true);
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.Key), AlfaValueType.String, true);
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.KeyType), AlfaValueType.String, true);
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.PageStart), AlfaValueType.String, true);
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.PageSize), AlfaValueType.String, true);
            ds.AddColumn(nameof(OpenAPIEditorDataSetColumn.PageToken), AlfaValueType.String, true);

            // Create in-place edit info
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(OpenAPIEditorDataSetColumn.Element.Header.Tr(), ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.Element)));
            ds.Info.CreateColInfo(OpenAPIEditorDataSetColumn.Mandatory.Header.Tr(), ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.Mandatory)));
            ds.Info.CreateColInfo(OpenAPIEditorDataSetColumn.Value.Header.Tr(), ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.Value))).ReadOnly = false;
            ds.Info.CreateColInfo(OpenAPIEditorDataSetColumn.Key.Header.Tr(), ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.Key))).IsVisible = false;
            ds.Info.CreateColInfo(OpenAPIEditorDataSetColumn.KeyType.Header.Tr(), ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.KeyType))).IsVisible = false;
            // The paging headers are literal strings passed without Tr(), unlike the enum-based
            // headers above.
            ds.Info.CreateColInfo("Page Start", ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.PageStart)));
            ds.Info.CreateColInfo("Page Size", ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.PageSize)));
            ds.Info.CreateColInfo("Page Token", ds.GetColIndex(nameof(OpenAPIEditorDataSetColumn.PageToken)));


            return ds;
        }
        /// <summary>
        /// Tree dataset of three string columns, Operation, OperationId and EntryName, each with
        /// default column info and no visibility or read-only overrides.
        /// </summary>
        public static AlfaDataSet CreateResMapEntryDataSet(List<string> columnNames = null)
        {
            // Create dataset
            AlfaDataSet ds = new AlfaDataSet();
            ds.IsTree = true;
            ds.AddColumn(nameof(ResMapEntryDataSetColumn.Operation), AlfaValueType.String, true);
            ds.AddColumn(nameof(ResMapEntryDataSetColumn.OperationId), AlfaValueType.String, true);
            ds.AddColumn(nameof(ResMapEntryDataSetColumn.EntryName), AlfaValueType.String, true);

            // Create in-place edit info
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(ResMapEntryDataSetColumn.Operation.Header.Tr(), ds.GetColIndex(nameof(ResMapEntryDataSetColumn.Operation)));
            ds.Info.CreateColInfo(ResMapEntryDataSetColumn.OperationId.Header.Tr(), ds.GetColIndex(nameof(ResMapEntryDataSetColumn.OperationId)));
            ds.Info.CreateColInfo(ResMapEntryDataSetColumn.EntryName.Header.Tr(), ds.GetColIndex(nameof(ResMapEntryDataSetColumn.EntryName)));

            return ds;
        }
        /// <summary>
        /// Editor tree dataset with six columns. FieldPath is hidden; PropertyName, Include,
        /// MappingPath and DataType are made writable; DataType takes its choices from an
        /// enum-built dataset. After this fixed setup, MakeVisible applies the caller's columnNames
        /// and visible flag on top of these defaults.
        /// </summary>
        public static AlfaDataSet CreateADIEntryEditorDataSet(List<string> columnNames = null, bool visible = false)
        {
            // Create dataset
            AlfaDataSet dataTypeDataSet = ADIF_DataType.None.CreateEnumDataSet(false, true);
            AlfaDataSet ds = new AlfaDataSet();
            ds.IsTree = true;
            ds.AddColumn(nameof(ADIFEntryEditorDataSetColumn.FieldPath), AlfaValueType.String, true);
            ds.AddColumn(nameof(ADIFEntryEditorDataSetColumn.FieldName), AlfaValueType.String, true);
            ds.AddColumn(nameof(ADIFEntryEditorDataSetColumn.PropertyName), AlfaValueType.String, true);
            ds.AddColumn(nameof(ADIFEntryEditorDataSetColumn.Include), AlfaValueType.Boolean, true);
            ds.AddColumn(nameof(ADIFEntryEditorDataSetColumn.MappingPath), AlfaValueType.String, true);
            ds.AddColumn(nameof(ADIFEntryEditorDataSetColumn.DataType), AlfaValueType.String, true);

            // Create in-place edit info
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(ADIFEntryEditorDataSetColumn.FieldPath.Header.Tr(), ds.GetColIndex(nameof(ADIFEntryEditorDataSetColumn.FieldPath))).IsVisible = false;
            ds.Info.CreateColInfo(ADIFEntryEditorDataSetColumn.FieldName.Header.Tr(), ds.GetColIndex(nameof(ADIFEntryEditorDataSetColumn.FieldName)));
            ds.Info.CreateColInfo(ADIFEntryEditorDataSetColumn.PropertyName.Header.Tr(), ds.GetColIndex(nameof(ADIFEntryEditorDataSetColumn.PropertyName))).ReadOnly = false;
            ds.Info.CreateColInfo(ADIFEntryEditorDataSetColumn.Include.Header.Tr(), ds.GetColIndex(nameof(ADIFEntryEditorDataSetColumn.Include))).ReadOnly = false;
            ds.Info.CreateColInfo(ADIFEntryEditorDataSetColumn.MappingPath.Header.Tr(), ds.GetColIndex(nameof(ADIFEntryEditorDataSetColumn.MappingPath))).ReadOnly = false;
            // Kept in a variable because two settings follow: ReadOnly is cleared for editing, and
            // Range ties the cell to the dataTypeDataSet built at the start.
            AlfaDataSetColInfo dt = ds.Info.CreateColInfo(ADIFEntryEditorDataSetColumn.DataType.Header.Tr(), ds.GetColIndex(nameof(ADIFEntryEditorDataSetColumn.DataType)));
            dt.ReadOnly = false;
            dt.Range = dataTypeDataSet;

            // Runs last so any listed column found gets IsVisible set to the visible argument,
            // overriding the defaults above, including the hidden FieldPath.
            MakeVisible(ds, columnNames, visible);

            return ds;
        }
        /// <summary>
        /// Flat four-column string dataset. No column is hidden or made writable by default;
        /// MakeVisible then applies the caller's list, hiding the listed columns when visible is
        /// left false.
        /// </summary>
        public static AlfaDataSet CreateCustomMapPropertyDataSet(List<string> columnNames = null, bool visible = false)
        {
            // Create dataset
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn(nameof(CustomMapPropertyDataSetColumn.PropertyName), AlfaValueType.String, true);
            ds.AddColumn(nameof(CustomMapPropertyDataSetColumn.Path), AlfaValueType.String, true);
            ds.AddColumn(nameof(CustomMapPropertyDataSetColumn.From), AlfaValueType.String, true);
            ds.AddColumn(nameof(CustomMapPropertyDataSetColumn.DataType), AlfaValueType.String, true);

            // Create in-place edit info
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(CustomMapPropertyDataSetColumn.PropertyName.Header.Tr(), ds.GetColIndex(nameof(CustomMapPropertyDataSetColumn.PropertyName)));
            ds.Info.CreateColInfo(CustomMapPropertyDataSetColumn.Path.Header.Tr(), ds.GetColIndex(nameof(CustomMapPropertyDataSetColumn.Path)));
            ds.Info.CreateColInfo(CustomMapPropertyDataSetColumn.From.Header.Tr(), ds.GetColIndex(nameof(CustomMapPropertyDataSetColumn.From)));
            ds.Info.CreateColInfo(CustomMapPropertyDataSetColumn.DataType.Header.Tr(), ds.GetColIndex(nameof(CustomMapPropertyDataSetColumn.DataType)));
            MakeVisible(ds, columnNames, visible);
            return ds;
        }
        /// <summary>
        /// Flat three-column dataset of Operation, OperationId and InputType. It takes no
        /// arguments, so every column keeps its default column info.
        /// </summary>
        public static AlfaDataSet CreateResourceFilterDataSet()
        {
            // Create dataset
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn(nameof(ResourceFilterDataSetColumn.Operation), AlfaValueType.String, true);
            ds.AddColumn(nameof(ResourceFilterDataSetColumn.OperationId), AlfaValueType.String, true);
            ds.AddColumn(nameof(ResourceFilterDataSetColumn.InputType), AlfaValueType.String, true);

            // Create in-place edit info
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(ResourceFilterDataSetColumn.Operation.Header.Tr(), ds.GetColIndex(nameof(ResourceFilterDataSetColumn.Operation)));
            ds.Info.CreateColInfo(ResourceFilterDataSetColumn.OperationId.Header.Tr(), ds.GetColIndex(nameof(ResourceFilterDataSetColumn.OperationId)));
            ds.Info.CreateColInfo(ResourceFilterDataSetColumn.InputType.Header.Tr(), ds.GetColIndex(nameof(ResourceFilterDataSetColumn.InputType)));
            return ds;
        }
        /// <summary>
        /// Tree dataset with thirteen columns. Only ParameterCaption, ParameterType, Mandatory,
        /// ParameterDefaultValue and ReportColumn are left visible; the other eight, including
        /// ParameterName and both report references, are hidden. Names in columnNames are hidden as
        /// well and never shown, since the closing loop only writes false.
        /// </summary>
        public static AlfaDataSet CreateReportMappingPresentationDataSet(List<string> columnNames = null)
        {
            // Create dataset
            AlfaDataSet ds = new AlfaDataSet();
            ds.IsTree = true;
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.ParameterName), AlfaValueType.String, true);
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.ParameterCaption), AlfaValueType.String, true);
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.ParameterType), AlfaValueType.String, true);
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.Mandatory), AlfaValueType.Boolean, true);
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.ParameterDefaultValue), AlfaValueType.String, true);
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.ReportColumn), AlfaValueType.String, true);
            // SecondaryReport and PrimaryReport are the only Reference-typed columns; the rest are
            // strings apart from the boolean Mandatory.
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.SecondaryReport), AlfaValueType.Reference, true);
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.PrimaryReportColumn), AlfaValueType.String, true);
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.SecondaryReportColumn), AlfaValueType.String, true);
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.Path), AlfaValueType.String, true);
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.PrimaryReport), AlfaValueType.Reference, true);
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.SchemaType), AlfaValueType.String, true);
            ds.AddColumn(nameof(GAIExportReportMappingDSColumn.RowType), AlfaValueType.String, true);
            // Create in-place edit info
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.ParameterName.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.ParameterName))).IsVisible = false;
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.ParameterCaption.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.ParameterCaption)));
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.ParameterType.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.ParameterType)));
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.Mandatory.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.Mandatory)));
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.ParameterDefaultValue.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.ParameterDefaultValue)));
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.ReportColumn.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.ReportColumn)));
            // Kept in a variable because two settings are applied to this entry:
            // ChoicePresentationStyle None and IsVisible false.
            AlfaDataSetColInfo colInfo = ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.SecondaryReport.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.SecondaryReport)));
            colInfo.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.None;
            colInfo.IsVisible = false;
            //Hidden
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.PrimaryReportColumn.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.PrimaryReportColumn))).IsVisible = false;
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.SecondaryReportColumn.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.SecondaryReportColumn))).IsVisible = false;
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.Path.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.Path))).IsVisible = false;
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.PrimaryReport.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.PrimaryReport))).IsVisible = false;
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.SchemaType.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.SchemaType))).IsVisible = false;
            ds.Info.CreateColInfo(GAIExportReportMappingDSColumn.RowType.Header.Tr(), ds.GetColIndex(nameof(GAIExportReportMappingDSColumn.RowType))).IsVisible = false;

            //Other columns are hidden
            if (columnNames != null && columnNames.Count > 0)
            {
                // Same effect as MakeVisible(ds, columnNames, false): a null or empty list changes
                // nothing, and names without column info are skipped.
                foreach (string columnName in columnNames)
                {
                    if (ds.GetColInfo(columnName) != null)
                    {
                        ds.GetColInfo(columnName).IsVisible = false;
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// Flat five-column dataset for response mapping. All five columns stay visible, and
        /// ClassProperty is the only one explicitly made writable.
        /// </summary>
        public static AlfaDataSet CreateResponseMapPresentationDataSet()
        {
            // Create dataset
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn(nameof(ResponseMapDataSetColumn.ParameterName), AlfaValueType.String, true);
            ds.AddColumn(nameof(ResponseMapDataSetColumn.ParameterType), AlfaValueType.String, true);
            ds.AddColumn(nameof(ResponseMapDataSetColumn.ClassProperty), AlfaValueType.String, true);
            ds.AddColumn(nameof(ResponseMapDataSetColumn.ClassPropertyType), AlfaValueType.String, true);
            ds.AddColumn(nameof(ResponseMapDataSetColumn.MapStatus), AlfaValueType.String, true);

            // Create in-place edit info
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(ResponseMapDataSetColumn.ParameterName.Header.Tr(), ds.GetColIndex(nameof(ResponseMapDataSetColumn.ParameterName)));
            ds.Info.CreateColInfo(ResponseMapDataSetColumn.ParameterType.Header.Tr(), ds.GetColIndex(nameof(ResponseMapDataSetColumn.ParameterType)));
            ds.Info.CreateColInfo(ResponseMapDataSetColumn.ClassProperty.Header.Tr(), ds.GetColIndex(nameof(ResponseMapDataSetColumn.ClassProperty))).ReadOnly = false;
            ds.Info.CreateColInfo(ResponseMapDataSetColumn.ClassPropertyType.Header.Tr(), ds.GetColIndex(nameof(ResponseMapDataSetColumn.ClassPropertyType)));
            ds.Info.CreateColInfo(ResponseMapDataSetColumn.MapStatus.Header.Tr(), ds.GetColIndex(nameof(ResponseMapDataSetColumn.MapStatus)));

            return ds;
        }
    }

    /// <summary>
    /// Choice list for input mapping kinds; each nested class pairs a stored Name with a translated
    /// Caption and an APIInputMappingType constant.
    /// </summary>
    public static class APIInputMappingEnum
    {
        /// <summary>
        /// Builds a one-column Name dataset with two rows, Class then Report, storing the constant
        /// Name with Set and the translated caption in TranslatedDatum. With bSort the rows are
        /// sorted; with bEmptyLine a blank row is inserted at index 0 afterward. For example,
        /// (true, true) yields three rows with the blank one first, whatever order Sort gives the
        /// other two.
        /// </summary>
        public static AlfaDataSet CreateEnumDataSet(bool bSort = false, bool bEmptyLine = false)
        {
            // Create dataset with input types 
            AlfaDataSet ds = new AlfaDataSet();
            // bSort is passed as the column's third argument and also controls the Sort call
            // below.
            ds.AddColumn("Name", AlfaValueType.String, bSort);
            AlfaDataSetRow r1 = ds.AddEmptyRow();
            r1[0].Set(ClassMap.Name);
            r1[0].TranslatedDatum = ClassMap.Caption.Tr();
            AlfaDataSetRow r2 = ds.AddEmptyRow();
            r2[0].Set(Report.Name);
            r2[0].TranslatedDatum = Report.Caption.Tr();
            if (bSort)
            {
                ds.Sort();
            }
            if (bEmptyLine)
            {
                // Inserted after sorting, so the blank row stays at the top instead of being moved
                // by Sort.
                ds.InsertRow(0);
            }
            return ds;
        }

        /// <summary>
        /// Name is the value stored in the dataset row, and inputType links it to
        /// APIInputMappingType. Caption is static readonly rather than const because it comes from
        /// a Translate() call, so it is computed once when the class is first initialized.
        /// </summary>
        public static class ClassMap
        {
            public const string Name = "Class";
            public const APIInputMappingType inputType = APIInputMappingType.Class;
            public static readonly string Caption = "Class Mapping".Translate();
        }

        public static class Report
        {
            public const string Name = "Report";
            public const APIInputMappingType inputType = APIInputMappingType.Report;
            public static readonly string Caption = "Report Mapping".Translate();
        }
    }
    /// <summary>
    /// Choice list for input types, built the same way as APIInputMappingEnum but with the Simple
    /// and Complex entries linked to APIInputType.
    /// </summary>
    public static class APIInputTypeEnum
    {
        /// <summary>
        /// Returns two rows, Simple then Complex, with the same sort and leading-blank-row rules as
        /// the mapping list: sorting happens first, and the blank row is inserted at index 0
        /// afterward.
        /// </summary>
        public static AlfaDataSet CreateEnumDataSet(bool bSort = false, bool bEmptyLine = false)
        {
            // Create dataset with input types 
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, bSort);
            AlfaDataSetRow r1 = ds.AddEmptyRow();
            r1[0].Set(Simple.Name);
            r1[0].TranslatedDatum = Simple.Caption.Tr();
            AlfaDataSetRow r2 = ds.AddEmptyRow();
            r2[0].Set(Complex.Name);
            r2[0].TranslatedDatum = Complex.Caption.Tr();
            if (bSort)
            {
                ds.Sort();
            }
            if (bEmptyLine)
            {
                ds.InsertRow(0);
            }
            return ds;
        }

        /// <summary>
        /// Name is stored in the row, inputType ties it to APIInputType.Simple, and Caption is
        /// translated once at class initialization.
        /// </summary>
        public static class Simple
        {
            public const string Name = "Simple";
            public const APIInputType inputType = APIInputType.Simple;
            public static readonly string Caption = "Simple".Translate();
        }

        /// <summary>
        /// Same three members as Simple, mapped to APIInputType.Complex.
        /// </summary>
        public static class Complex
        {
            public const string Name = "Complex";
            public const APIInputType inputType = APIInputType.Complex;
            public static readonly string Caption = "Complex".Translate();
        }
    }
}
