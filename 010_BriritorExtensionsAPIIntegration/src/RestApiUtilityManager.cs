/*
 * Static helpers that turn an OpenAPI description plus report, class and user data into REST
 * requests, and that look after the related OAuth tokens, HTTP responses and mapping grids.
 * GetAPICntx loads the OpenAPI document and the response-process XML. PrepareRequests then drives
 * request building: it loads the filter rows, adds Method and RequestBody columns, fills JSON
 * bodies from report rows through FillReportData, renames columns to parameter names and cuts the
 * rows into batches of at most 100 as ResourceFilter objects. The export dataset builders store
 * the Path column index in shared static holders (ExportMappingDataSetColumn,
 * ExportReportMappingDataSetColumn), so a builder must run before the recursive filler that reads
 * that index. The token helpers read and write token fields on the connection instance, and
 * CheckAuth refreshes an expired OAuth2 token before a call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Interfaces;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Readers;
using Microsoft.OpenApi.Writers;
using Newtonsoft.Json.Linq;
using ZendeLin;
using Microsoft.OpenApi.Expressions;
using System.Data.Common;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Text.Json.Serialization;
using System.IO;

namespace Briritor.Extensions.APIIntegration
{
    public partial class RestApiUtilityManager
    {
        /// <summary>
        /// Gets API Context
        /// </summary>
        /// <param name="aCntx"></param>
        /// <returns></returns>
        public static APICntx GetAPICntx(IAlfaContext aCntx)
        {
            // The AlfaTextTemplate file type makes GetOpenApiDocument read the OpenAPI text from a
            // view-manager text template named by OASFileName; the response-process XML is loaded
            // separately, by XML object name.
            APIFileInfo fileInfo = new APIFileInfo();
            fileInfo.FileType = APIFileType.AlfaTextTemplate;
            fileInfo.OASFileName = "AzureDevOpsServicesOAS";
            fileInfo.RPFileName = "AzureDevOpsServicesRPConfig";
            //Get XML
            var apiCntx = new APICntx
            {
                Cntx = aCntx,
                OAS = GetOpenApiDocument(aCntx, fileInfo),
                RPXml = GetResponseProcessXML(aCntx, "AzureDevOpsServicesRPConfig"),
                ReportCategory = MMUseCaseManager.UseCases.GenericOASIntegration,
                FileInfo = fileInfo
            };
            return apiCntx;
        }

        /// <summary>
        /// Gets OAS3 document from the act file
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        public static OpenApiDocument GetOpenApiDocument(IAlfaContext aCntx, APIFileInfo fileInfo)
        {
            // Stays null for any file type other than the two handled below, so a caller passing
            // an unrecognised type gets no document.
            OpenApiDocument result = null;
            switch (fileInfo.FileType)
            {
                case APIFileType.AlfaTextTemplate:
                    var oasTemplate = aCntx.ModelSource.ViewManager.GetTextTemplate(fileInfo.OASFileName);
                    // A missing template is logged at INFO level and gives null instead of an
                    // exception, so callers must handle a null document.
                    if (oasTemplate == null)
                    {
                        FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName()+string.Format(ExtensionsTr.Tr(APIIntegrationErrorMsg.NoOpenAPIDocuments), fileInfo.OASFileName), aCntx.LogWriter, AlfaLogEntryType.INFO);
                        return null;
                    }
                    // The parse diagnostics are dropped here; ReadOpenApiDocument returns them
                    // when a caller needs to see reading errors.
                    var reader = new OpenApiStringReader();
                    return reader.Read(oasTemplate.Text, out var diagnostic); 
                // AlfaString parses the document text held directly in fileInfo.Data, without any
                // template lookup.
                case APIFileType.AlfaString:
                    reader = new OpenApiStringReader();
                    return reader.Read(fileInfo.Data, out var diagnosticStr);
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Converts OAS json string to OAS3 document
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static (OpenApiDocument, OpenApiDiagnostic) ReadOpenApiDocument(string json)
        {
            // Same parse as GetOpenApiDocument, but the diagnostic is returned together with the
            // document so the caller can inspect the errors and warnings from reading.
            var reader = new OpenApiStringReader();
            var document = reader.Read(json, out var diagnostic);
            return (document, diagnostic);
        }
        /// <summary>
        /// Gets REST API response process XML
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static APIResponseProcess GetResponseProcessXML(IAlfaContext aCntx, string fileName)
        {
            // The XmlDef text of the named XML object is deserialized into an APIResponseProcess;
            // GetOperation later matches the entries in its Resources list by name.
            AlfaXmlObject rpconfigXmlObject = CommonUtils.GetXmlObject(aCntx, fileName);
            APIResponseProcess rpConfig = XmlHelper.XmlDeserialize<APIResponseProcess>(rpconfigXmlObject.XmlDef);
            return rpConfig;
        }

        /// <summary>
        /// Creates parameter dataset
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static AlfaDataSet CreateParameterDataSet(IAlfaContext aCntx, List<APIParameter> parameters)
        {
            // ReportColumn and ClassProperty are hidden. The visible columns are name, type,
            // mandatory flag, default value and the editable ParameterValue column at index 4.
            var dsParam = CreateParameterPresentationDataSet(new List<string> { "ReportColumn", "ClassProperty" });
            foreach (var param in parameters)
            {
                // Columns 0 to 3 are written by position, which relies on the fixed column order
                // built in CreateParameterPresentationDataSet.
                var row = dsParam.AddEmptyRow();
                row.Values[0].Set(param.Name);
                row.Values[1].Set(param.Type.ToString());
                row.Values[2].Set(param.Mandatory);
                row.Values[3].Set(param.StrDefaultValue);

                // The parameter type decides the kind of value cell at index 4: most types get a
                // plain cell, booleans get a yes/no choice list and string enums get a list of
                // allowed values.
                switch (param.Type)
                {
                    case AlfaValueType.Numeric:
                    case AlfaValueType.Real:
                    case AlfaValueType.Integer:
                    case AlfaValueType.DateTime:
                    case AlfaValueType.Date:
                    case AlfaValueType.Time:
                        row.CreateCellInfo(4);
                        break;
                    case AlfaValueType.Text:
                        row.CreateCellInfo(4);
                        break;

                    case AlfaValueType.Boolean:
                        // A yes/no choice dataset is created for each boolean row, and its cell is
                        // explicitly made writable.
                        AlfaDataSet dsboolean = aCntx.GetBoolDataSet(CaseStyles.YesNo, false, false);
                        var bOnCell = row.CreateCellInfo(4, dsboolean);
                        bOnCell.ReadOnly = false;
                        break;
                    case AlfaValueType.Reference:
                        row.CreateCellInfo(4);
                        break;
                    case AlfaValueType.String:
                    case AlfaValueType.StringArray:
                        AlfaDataSetCellInfo cell = null;
                        // For a string enum the allowed values come from the parameter's
                        // DefaultValue converted to a string array, so the default value carries
                        // the whole choice list rather than a single value.
                        if (param.SubType == ParameterSubType.StringEnum)
                        {
                            var array = param.DefaultValue.ToStringArray();
                            var stringDataSet = aCntx.CreateStringDataSet(array, false);
                            cell = row.CreateCellInfo(4, stringDataSet);
                        }
                        else
                        {
                            cell = row.CreateCellInfo(4);
                        }
                        cell.ReadOnly = false;
                        break;
                    default:
                        break;
                }
            }
            CommonUtils.CreateDummyRowReference(aCntx, dsParam);
            return dsParam;
        }

        /// <summary>
        /// Creates export class mapping dataset
        /// </summary>
        /// <param name="APICntx"></param>
        /// <param name="schemaInfo"></param>
        /// <param name="alfaClass"></param>
        /// <returns></returns>
        public static AlfaDataSet CreateExportClassMappingDataSet(APICntx APICntx, SchemaInfo schemaInfo, AlfaClass alfaClass)
        {
            // Building this tree dataset also sets ExportMappingDataSetColumn.Path.Index, which
            // FillClassProperty reads further down.
            var dsExport = CreateExportPresentationDataSet();
            // The names of the class's primitive properties become the choice list offered in the
            // ClassProperty cells of leaf rows.
            var briritorClassPropertyNames = AlfaClassUtils.GetBriritorPrimitiveProperties(APICntx.Cntx, alfaClass.Name).Select(s => s.Name).ToList();
            var dsSimple = APICntx.Cntx.CreateStringDataSet(briritorClassPropertyNames, true);
            // The same variable is reused for the reference-property names, which form
            // dsReference, passed on to FillClassProperty.
            briritorClassPropertyNames = AlfaClassUtils.GetBriritorReferenceProperties(APICntx.Cntx, alfaClass.Name, true).Select(s => s.Name).ToList();
            var dsReference = APICntx.Cntx.CreateStringDataSet(briritorClassPropertyNames, true);
            // An inline schema takes precedence; otherwise the referenced schema is looked up in
            // the document's components by reference id. Only first-level properties are taken,
            // including those brought in through AllOf.
            var parameters = GetFirstLevelParameters(schemaInfo.Schema ?? APICntx.OAS.Components.Schemas[schemaInfo.SchemaRef.Id]);
            // The single top-level row is named Root. FillClassProperty gives it the path $ for an
            // object schema and $[*] for an array schema.
            var row = dsExport.AddEmptyRow();
            row.Values[(int)ExportMappingDataSetColumn.ParameterName.Index].Set("Root");
            row.Values[(int)ExportMappingDataSetColumn.ParameterType.Index].Set(schemaInfo.Type);
            // AddClassMappingNode hangs the schema parameters below the root row. The recursive
            // fill then walks the whole tree top-down, starting with the root.
            AddClassMappingNode(parameters, dsExport, row);
            FillClassProperty(dsExport.Rows, dsSimple, dsReference);
            return dsExport;
        }

        /// <summary>
        /// Creates export report mapping dataset
        /// </summary>
        /// <param name="APICntx"></param>
        /// <param name="schemaInfo"></param>
        /// <param name="refReport"></param>
        /// <param name="dsReports"></param>
        /// <returns></returns>
        public static AlfaDataSet CreateExportReportMappingDataSet(APICntx APICntx, SchemaInfo schemaInfo, AlfaReference refReport, AlfaDataSet dsReports)
        {
            // Creating the presentation dataset first also stores the Path column index in
            // ExportReportMappingDataSetColumn, which FillReportColumns depends on.
            var dsExportReportMapping = CreateReportMappingPresentationDataSet();
            var report = APICntx.Cntx.ModelSource.ReportManager.GetReport(refReport);
            // The report's value dataset is loaded only for its column names, which become the
            // choice list for the report-column cells.
            var dsReport = APICntx.Cntx.GetReportValueDataSet(report.Reference, 60000);
            var schema = schemaInfo.Schema ?? APICntx.OAS.Components.Schemas[schemaInfo.SchemaRef.Id];
            var reportRangeColNames = dsReport.Columns;
            var dsReportRangeCol = APICntx.Cntx.CreateStringDataSet(reportRangeColNames, false);
            var row = dsExportReportMapping.AddEmptyRow();
            // The root row holds the primary report reference as text; FillReportColumns copies it
            // down to every child row.
            row.Values[(int)ExportReportMappingDataSetColumn.ParameterName.Index].Set("Root");
            row.Values[(int)ExportReportMappingDataSetColumn.ParameterType.Index].Set(schemaInfo.Type);
            row.Values[(int)ExportReportMappingDataSetColumn.PrimaryReport.Index].Set(report.Reference.ToString());
            AddReportMappingNode(schema, dsExportReportMapping, row);
            // depth is passed by reference and goes up by one on each recursive call of
            // FillReportColumns.
            int depth = 0;
            FillReportColumns(dsExportReportMapping.Rows, dsReportRangeCol, dsReports, ref depth);
            return dsExportReportMapping;
        }
        /// <summary>
        /// Creates presentation dataset for export recursive operation
        /// </summary>
        /// <returns></returns>
        public static AlfaDataSet CreateExportPresentationDataSet(List<string> columnNames = null)
        {
            // IsTree lets rows hold child rows, which the recursive fillers walk through row.Rows
            // and row.Parent.
            AlfaDataSet dataSet = new AlfaDataSet();
            dataSet.IsTree = true;
            dataSet.AddColumn("ParameterName", AlfaValueType.String, true);
            dataSet.AddColumn("ParameterType", AlfaValueType.String, true);
            dataSet.AddColumn("ClassProperty", AlfaValueType.String, true);
            dataSet.AddColumn("Path", AlfaValueType.String, true);
            dataSet.Info = new AlfaDataSetInfo();
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportMappingDataSetColumn.ParameterName.Header), dataSet.GetColIndex("ParameterName"));
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportMappingDataSetColumn.ParameterType.Header), dataSet.GetColIndex("ParameterType"));
            // ClassProperty starts read-only. FillClassProperty makes it writable only on leaf
            // rows (neither object nor array), where it attaches the simple-property choices.
            var col = dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportMappingDataSetColumn.ClassProperty.Header), dataSet.GetColIndex("ClassProperty"));
            col.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;
            col.ReadOnly = true;
            // The static Path index is assigned here, so any code that reads
            // ExportMappingDataSetColumn.Path.Index must run after this builder.
            ExportMappingDataSetColumn.Path.Index = dataSet.GetColIndex("Path");
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportMappingDataSetColumn.Path.Header), dataSet.GetColIndex("Path"));
            // Names in columnNames that have no column info are ignored; matching columns are
            // hidden, not removed, so column indexes stay the same.
            if (columnNames != null && columnNames.Count>0)
            {
                foreach (var colname in columnNames)
                {
                    if (dataSet.GetColInfo(colname) != null)
                    {
                        dataSet.GetColInfo(colname).IsVisible = false;
                    }
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Creates presentaion dataset for export to report recursive operation
        /// </summary>
        /// <returns></returns>
        public static AlfaDataSet CreateReportMappingPresentationDataSet(List<string> columnNames = null)
        {
            AlfaDataSet dataSet = new AlfaDataSet();
            dataSet.IsTree = true;
            dataSet.AddColumn("ParameterName", AlfaValueType.String, true);
            dataSet.AddColumn("ParameterType", AlfaValueType.String, true);
            dataSet.AddColumn("ReportColumn", AlfaValueType.String, true);
            // The order fixes the column indexes: 0 ParameterName, 1 ParameterType, 2
            // ReportColumn, 3 SecondaryReport, 4 PrimaryReportColumn, 5 SecondaryReportColumn, 6
            // Path, 7 PrimaryReport, 8 ParameterDefaultValue, 9 SchemaType.
            dataSet.AddColumn("SecondaryReport", AlfaValueType.Reference, true);
            dataSet.AddColumn("PrimaryReportColumn", AlfaValueType.String, true);
            dataSet.AddColumn("SecondaryReportColumn", AlfaValueType.String, true);
            dataSet.AddColumn("Path", AlfaValueType.String, true);
            dataSet.AddColumn("PrimaryReport", AlfaValueType.Reference, true);
            dataSet.AddColumn("ParameterDefaultValue", AlfaValueType.String, true);
            dataSet.AddColumn("SchemaType", AlfaValueType.String, true);
            dataSet.Info = new AlfaDataSetInfo();
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportReportMappingDataSetColumn.ParameterName.Header), dataSet.GetColIndex("ParameterName"));
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportReportMappingDataSetColumn.ParameterType.Header), dataSet.GetColIndex("ParameterType"));
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportReportMappingDataSetColumn.ParameterReportColumn.Header), dataSet.GetColIndex("ReportColumn"));
            // SecondaryReport is shown as a fixed choice list; FillReportColumns later attaches
            // the list of reports to the array rows.
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportReportMappingDataSetColumn.SecondaryReport.Header), dataSet.GetColIndex("SecondaryReport")). ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportReportMappingDataSetColumn.PrimaryReportColumn.Header), dataSet.GetColIndex("PrimaryReportColumn"));
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportReportMappingDataSetColumn.SecondaryReportColumn.Header), dataSet.GetColIndex("SecondaryReportColumn"));
            // As in the class-mapping builder, the Path index is written into shared static state
            // here, before FillReportColumns reads it.
            ExportReportMappingDataSetColumn.Path.Index = dataSet.GetColIndex("Path");
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportReportMappingDataSetColumn.Path.Header), dataSet.GetColIndex("Path"));
            // PrimaryReport, ParameterDefaultValue and SchemaType are always created hidden, in
            // addition to any names passed in columnNames.
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportReportMappingDataSetColumn.PrimaryReport.Header), dataSet.GetColIndex("PrimaryReport")).IsVisible=false;
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportReportMappingDataSetColumn.ParameterDefaultValue.Header), dataSet.GetColIndex("ParameterDefaultValue")).IsVisible = false;
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ExportReportMappingDataSetColumn.SchemaType.Header), dataSet.GetColIndex("SchemaType")).IsVisible = false;


            // Same hiding rule as CreateExportPresentationDataSet: unknown names are skipped and
            // the columns stay in place.
            if (columnNames != null && columnNames.Count > 0)
            {
                foreach (var colname in columnNames)
                {
                    if (dataSet.GetColInfo(colname) != null)
                    {
                        dataSet.GetColInfo(colname).IsVisible = false;
                    }

                }
            }
            return dataSet;
        }

        /// <summary>
        /// Creates parameter dataset from report
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="parameters"></param>
        /// <param name="refReport"></param>
        /// <returns></returns>
        public static AlfaDataSet CreateParameterReportDataSet(IAlfaContext aCntx, List<APIParameter> parameters, AlfaReference refReport)
        {
            // The report is loaded through GetReportValueDataSet only to list its columns for the
            // ReportColumn choice cell.
            var report = aCntx.ModelSource.ReportManager.GetReport(refReport);
            var dsReport = aCntx.GetReportValueDataSet(report.Reference, 60000);
            // ParameterValue and ClassProperty are hidden, so each parameter is mapped to a report
            // column instead of receiving a typed value.
            var dsParam = CreateParameterPresentationDataSet(new List<string> { "ParameterValue", "ClassProperty" });
            var reportRangeColNames = dsReport.Columns;
            var dsReportRangeCol = aCntx.CreateStringDataSet(reportRangeColNames, false);
            foreach (var param in parameters)
            {
                var row = dsParam.AddEmptyRow();
                row.Values[0].Set(param.Name);
                row.Values[1].Set(param.Type.ToString());
                row.Values[2].Set(param.Mandatory);
                row.Values[3].Set(param.StrDefaultValue);
                // Index 5 is the ReportColumn column in the fixed layout of
                // CreateParameterPresentationDataSet; each row's cell offers the report's column
                // names.
                AlfaDataSetCellInfo cell = row.CreateCellInfo(5, dsReportRangeCol);
                cell.ReadOnly = false;
            }
            CommonUtils.CreateDummyRowReference(aCntx, dsParam);
            return dsParam;
        }

        /// <summary>
        /// Creates parameter dataset from class
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="parameters"></param>
        /// <param name="alfaClass"></param>
        /// <returns></returns>
        public static AlfaDataSet CreateParameterClassDataSet(IAlfaContext aCntx, List<APIParameter> parameters, AlfaClass alfaClass)
        {
            // The global property names of the class form the choice list for each parameter's
            // ClassProperty cell.
            var alfaClassGlobalPropertyNames = alfaClass.GetGlobalPropertiesNames();
            var dsClassPropertyGlobal = aCntx.CreateStringDataSet(alfaClassGlobalPropertyNames, true);
            var dsParam = CreateParameterPresentationDataSet(new List<string> { "ParameterValue", "ReportColumn" });
            foreach (var param in parameters)
            {
                var row = dsParam.AddEmptyRow();
                row.Values[0].Set(param.Name);
                row.Values[1].Set(param.Type.ToString());
                row.Values[2].Set(param.Mandatory);
                row.Values[3].Set(param.StrDefaultValue);
                
                // Here the column index is looked up by name; in the fixed layout it resolves to
                // 6.
                AlfaDataSetCellInfo cell = row.CreateCellInfo(dsParam.GetColIndex("ClassProperty"), dsClassPropertyGlobal);
                cell.ReadOnly = false;
            }
            CommonUtils.CreateDummyRowReference(aCntx, dsParam);
            return dsParam;
        }

        /// <summary>
        /// Gets request body schema from operation 
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static SchemaInfo GetRequestBodySchemaInfo(OpenApiOperation operation)
        {
            // Returns null when there is no operation, no request body or a body with no media
            // types.
            var schemaInfo = new SchemaInfo();
            if (operation?.RequestBody == null || operation.RequestBody?.Content?.Count == 0)
                return null;
            // Only the first media type of the request body is used, whatever its content type.
            var openApiMediaType = operation.RequestBody.Content.First().Value;
            var schemaRef = openApiMediaType.Schema?.Reference;
            // A referenced schema is recorded as an object type together with its reference, to be
            // resolved later from Components.Schemas by reference id; an inline schema is stored
            // as it is, with its own type.
            if (schemaRef != null)
            {
                schemaInfo.Type = OpenAPISchemaType.Object;
                schemaInfo.SchemaRef = schemaRef;
                schemaInfo.HasSchema = true;
            }
            else
            {
                schemaInfo.Type = openApiMediaType.Schema.Type;
                schemaInfo.HasSchema = true;
                schemaInfo.Schema = openApiMediaType.Schema;
            }
            if (!schemaInfo.HasSchema)
                return null;
            return schemaInfo;
        }

        /// <summary>
        /// Converts OperationType to RestMethod enum
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static RestMethod ConvertRestMethod(OperationType type)
        {
            // Operation types without a case, such as Head, Options or Trace, fall through to GET.
            switch (type)
            {
                case OperationType.Get:
                    return RestMethod.GET;
                case OperationType.Patch:
                    return RestMethod.POST;
                case OperationType.Post:
                    return RestMethod.POST;
                case OperationType.Put:
                    return RestMethod.PUT;
                case OperationType.Delete:
                    return RestMethod.DELETE;
                default:
                    break;
            }
            return RestMethod.GET;
        }

        /// <summary>
        /// Builds paging filter from data
        /// </summary>
        /// <param name="dsFilter"></param>
        /// <param name="exResource"></param>
        /// <returns></returns>
        public static List<ResourceFilter> BuildResourceFilters(AlfaDataSet dsFilter, GAIResource exResource)
        {
            // Each chunk from SplitDataSet becomes one ResourceFilter; all chunks share the same
            // method, operation, paging and resource information.
            List<ResourceFilter> lsResourceFilters = new List<ResourceFilter>();
            var splitDatasets = SplitDataSet(dsFilter);
            int methodIndex = dsFilter.GetColIndex("Method");
            // The method is read from the first row only. AddAdditionalColumns writes the same
            // method into every row, and PrepareRequests always hands over at least one row, so
            // row 0 stands for all of them.
            RestMethod methodType = dsFilter.Rows[0].GetString(methodIndex).ToEnum<RestMethod>();
            foreach (var splitDs in splitDatasets)
            {
                var resourceFilter = new ResourceFilter();
                resourceFilter.ParamFilter = splitDs;
                resourceFilter.RestMethod = methodType;
                resourceFilter.OperationId = exResource.OperationId;
                // Resource is filled with the operation id as well, the same value as OperationId.
                resourceFilter.Resource = exResource.OperationId;
                resourceFilter.Paging = exResource.Paging;
                resourceFilter.ResourceInfo = exResource;
                lsResourceFilters.Add(resourceFilter);
            }
            return lsResourceFilters;
        }

        /// <summary>
        /// Prepares data for REST API request
        /// </summary>
        /// <param name="gaiCntx"></param>
        /// <returns></returns>
        public static List<ResourceFilter> PrepareRequests(GAICntx gaiCntx)
        {
            var exResource = gaiCntx.ActiveResource;
            // Filter rows come first from the mapped report, evaluated for the event object and
            // the report arguments. When that yields no rows, the user-entered parameter values
            // are used, and as a last resort a dataset with one empty row, so one filter row still
            // exists.
            var dsFilter = gaiCntx.Cntx.GetReportValueDataSet(exResource.ReportMappingInputData?.Report, gaiCntx.EventBaseObject, exResource.ReportMappingInputData?.ReportArgs);
            if (dsFilter == null || dsFilter.Rows.Count == 0)
            {
                dsFilter = GetUserValueDataSet(exResource);
                if (dsFilter == null)
                {
                    dsFilter = new AlfaDataSet();
                    dsFilter.AddEmptyRow();
                }
            }
            // Must run before GenerateRequestBody and BuildResourceFilters. Both read the Method
            // column, and for non-GET operations GenerateRequestBody writes the RequestBody column
            // added here.
            AddAdditionalColumns(gaiCntx, dsFilter);
            #region Report Requirement
            List<AlfaDataSet> dsAllFilters = new List<AlfaDataSet>();
            var contentMappings = exResource.ReportMappingInputData?.ContentMapping;
            var paramMappings = exResource.ReportMappingInputData?.ParameterMapping;
            List<AlfaReference> refReports = new List<AlfaReference>();

            if (contentMappings != null)
            {
                // Every report named in the content mappings (primary and secondary) is loaded,
                // plus the main report. Null or empty references are dropped and duplicates
                // removed, so each report is read once.
                refReports.AddRange(contentMappings.Select(r => r.PrimaryReport));
                refReports.AddRange(contentMappings.Select(r => r.SecondaryReport));
            }
            refReports.Add(exResource.ReportMappingInputData?.Report);
            refReports.RemoveAll(r => AlfaReference.IsNullOrEmpty(r));
            refReports = refReports.Distinct().ToList();
            foreach (var refReport in refReports)
            {
                AlfaDataSet dSet = gaiCntx.Cntx.GetReportValueDataSet(refReport, gaiCntx.EventBaseObject, exResource.ReportMappingInputData?.ReportArgs, dsNameType: DSNameType.ReportReference);
                // Each dataset is named after its report reference text. FillReportData finds the
                // datasets by comparing this name with PrimaryReport.ToString() and
                // SecondaryReport.ToString().
                dSet.Name = refReport.ToString();
                dsAllFilters.Add(dSet);
            }

            // Bodies are built while the filter columns still carry their report column names;
            // MapParamToReportColumn renames them only afterwards.
            GenerateRequestBody(gaiCntx, dsFilter, dsAllFilters);
            #endregion
            //Converts parameter to report.column to generate input filter.dsFilter dataset column to operation parameters
            MapParamToReportColumn(dsFilter, exResource);
            List<ResourceFilter> lsResourceFilters = BuildResourceFilters(dsFilter, exResource);
            dsFilter.Rows.Clear();
            dsAllFilters.Clear();
            return lsResourceFilters;
        }

        /// <summary>
        /// Gets the user value dataset.
        /// </summary>
        /// <returns></returns>
        private static AlfaDataSet GetUserValueDataSet(GAIResource exResource)
        {
            // Returns null when there is no user parameter mapping or it is empty, which makes
            // PrepareRequests fall back to a dataset with one empty row.
            if (exResource.UserParameterMappingInputData == null || exResource.UserParameterMappingInputData.ParameterMapping.Count == 0)
                return null;

            // Builds one column per mapped parameter name and a single row holding the entered
            // values, so a user-driven run yields exactly one filter row.
            AlfaDataSet userDataSet = new AlfaDataSet();
            foreach (var param in exResource.UserParameterMappingInputData.ParameterMapping)
                userDataSet.Columns.Add(param.ParameterName);
            var row = userDataSet.AddEmptyRow();
            foreach (var param in exResource.UserParameterMappingInputData.ParameterMapping)
            {
                row.Values[userDataSet.GetColIndex(param.ParameterName)].Set(param.ParameterValue);
            }
            return userDataSet;
        }

        /// <summary>
        /// Add additional columns to dataset
        /// </summary>
        /// <param name="gaiCntx"></param>
        /// <param name="dsFilter"></param>
        public static void AddAdditionalColumns(GAICntx gaiCntx, AlfaDataSet dsFilter)
        {
            //set default values for additional columns in filter dataset
            //1> Request Method
            //2>Request Body
            var exResource = gaiCntx.ActiveResource;
            var operationId = exResource.OperationId;
            // This two-argument GetOperationInfoById searches every path. If the id is not found
            // it returns a default pair whose Key is OperationType.Get, so no RequestBody column
            // is added and the method becomes GET.
            var oasResourceInfo = GetOperationInfoById(gaiCntx.AlfaOAS, operationId);
            //2>Request Body
            if (oasResourceInfo.Key != OperationType.Get)
                dsFilter.AddColumn("RequestBody", AlfaValueType.String);
            //1> Request Method
            dsFilter.AddColumn("Method", AlfaValueType.String);
            // Every row receives the same converted method; BuildResourceFilters later reads it
            // back from row 0.
            int methodIndex = dsFilter.GetColIndex("Method");
            var restMethod = ConvertRestMethod(oasResourceInfo.Key);
            foreach (var item in dsFilter.Rows)
            {
                item.Values[methodIndex].Set(restMethod);
            }
        }

        /// <summary>
        /// Fills method type
        /// </summary>
        /// <param name="operationInfo"></param>
        /// <param name="dsFilter"></param>
        public static void FillMethodType(KeyValuePair<OperationType, OpenApiOperation> operationInfo, AlfaDataSet dsFilter)
        {
            // Requires an existing Method column; unlike AddAdditionalColumns, this adds no
            // columns.
            int methodIndex = dsFilter.GetColIndex("Method");
            RestMethod restMethod = ConvertRestMethod(operationInfo.Key);
            foreach (var item in dsFilter.Rows)
            {
                item.Values[methodIndex].Set(restMethod);
            }
        }

        /// <summary>
        /// Generates request body
        /// </summary>
        /// <param name="gaiCntx"></param>
        /// <param name="dsFilter"></param>
        /// <param name="dsAllFilters"></param>
        public static void GenerateRequestBody(GAICntx gaiCntx, AlfaDataSet dsFilter, List<AlfaDataSet> dsAllFilters)
        {
            var exResource = gaiCntx.ActiveResource;
            var methodIndex = dsFilter.GetColIndex("Method");
            // GET operations carry no body, so nothing is generated, and the RequestBody column,
            // which exists only for non-GET operations, is never touched.
            var operationInfo = GetOperationInfoById(gaiCntx.AlfaOAS, exResource.OperationId);
            if (operationInfo.Key == OperationType.Get)
                return;
            RestMethod method = ConvertRestMethod(operationInfo.Key);
            // GetOperationInfo wraps the single operation in a one-element list tagged with the
            // method; the row loop below finds it again by that method.
            var operationInfoList = GetOperationInfo(gaiCntx.AlfaOAS, exResource.Name, operationInfo.Value, method);
            var paramMappings = exResource.ReportMappingInputData.ParameterMapping;
            // When parameter mappings exist, the row being processed is pushed into the matching
            // filter dataset before its body is filled.
            var IsParamMappingDefined = paramMappings != null && paramMappings.Count>0;
            foreach (var opInfo in operationInfoList)
            {
                var retInfo = GetRequestBodySchemaInfo(opInfo.Operation);
                // The body schema is resolved inline or through Components.Schemas, and
                // ConstructJsonFromSchema builds a JSON template from it that each row then fills
                // in.
                var schema = retInfo.Schema ?? gaiCntx.AlfaOAS.Components.Schemas[retInfo.SchemaRef.Id];
                var resourceJsonBody = JSONUtils.ConstructJsonFromSchema(schema);
                opInfo.Body = resourceJsonBody;
                opInfo.Schema = schema;
                opInfo.SchemaType = retInfo.Type;

            }
            // With exactly one content mapping of array type and several filter rows, only the
            // first row is kept, so one body is built. The loop runs backwards so that RemoveAt
            // does not shift rows it has yet to visit.
            if (exResource.ReportMappingInputData.ContentMapping.Count == 1 
                && exResource.ReportMappingInputData.ContentMapping[0].ParameterType == "array" 
                && dsFilter.Rows.Count > 1)
            {
                //remove all rows except first row
                for (int ik = dsFilter.Rows.Count -1; ik > 0 ; ik--)
                {
                    dsFilter.Rows.RemoveAt(ik);
                }
            }
            foreach (var row in dsFilter.Rows)
            {
                JToken oasRequestBody = null;
                // Each row starts from a deep clone of the template, so values written for one row
                // never leak into another row's body.
                var OperInfo = operationInfoList.FirstOrDefault(p => p.Method == method);
                row.Values[methodIndex].Set(OperInfo.Method);
                if (OperInfo.SchemaType.Equals(OpenAPISchemaType.Array))
                {
                    oasRequestBody = OperInfo.Body.DeepClone();
                }
                else if (OperInfo.SchemaType.Equals(OpenAPISchemaType.Object))
                {
                    oasRequestBody = OperInfo.Body.DeepClone();
                }
                
                if (IsParamMappingDefined )
                {
                    // Looks for the filter dataset whose name equals dsFilter's own name and
                    // replaces its rows with the current row only.
                    var filterDataset = dsAllFilters.FirstOrDefault(f => f.Name == dsFilter.Name);
                    if (filterDataset != null)
                    {
                        filterDataset.Rows.Clear();
                        filterDataset.Rows.Add(row);
                    }
                }
                    
                // FillReportData writes report values into the cloned body. The AID properties it
                // adds to match array elements with report rows are then passed to RemoveFields,
                // and RemoveEmptyChildren prunes what stayed empty before the JSON text is stored
                // in RequestBody.
                FillReportData(row.Reference, exResource.ReportMappingInputData.ContentMapping, oasRequestBody, dsAllFilters);
                oasRequestBody.RemoveFields("AID");
                oasRequestBody = oasRequestBody.RemoveEmptyChildren();
                var colIndex = dsFilter.GetColIndex("RequestBody");
                row.Values[colIndex].Set(oasRequestBody.ToString());
            }
        }

        /// <summary>
        /// Converts paramter to report columns
        /// </summary>
        /// <param name="dsFilters"></param>
        /// <param name="exResource"></param>
        public static void MapParamToReportColumn(AlfaDataSet dsFilters, GAIResource exResource)
        {
            // Renames filter columns in place from report column names to API parameter names,
            // first for parameter mappings and then for content mappings; unmapped columns keep
            // their names. Example: a column CustName mapped to the parameter name becomes name.
            ReportMapping reportMapping = exResource.ReportMappingInputData;
            if (reportMapping == null)
                return;
            foreach (ParameterMapping paramMapping in exResource.ReportMappingInputData?.ParameterMapping)
            {
                int index = dsFilters.Columns.IndexOf(paramMapping.ReportColumn);
                if (index >= 0)
                {
                    dsFilters.Columns[index] = paramMapping.ParameterName;
                }
            }
            if (exResource.ReportMappingInputData?.ContentMapping != null)
            {
                foreach (var contentMap in exResource.ReportMappingInputData.ContentMapping)
                {
                    int index = dsFilters.Columns.IndexOf(contentMap.ReportColumn);
                    if (index >= 0)
                    {
                        dsFilters.Columns[index] = contentMap.ParameterName;
                    }
                }
            }
        }

        /// <summary>
        /// Save API Responses in xml into a file
        /// </summary>
        /// <param name="responseInfo"></param>
        /// <param name="fileName"></param>
        /// <param name="fileCount"></param>
        public static void SaveFile(APIResponseInfo responseInfo, string fileName, int fileCount = -1)
        {
            Root filedata = null;
            // A response without tables writes nothing.
            if (responseInfo.Data.Tables.Count == 0)
                return;
            // With a file counter, the number is placed between the dot-separated parts of the
            // name: out.json with fileCount 3 becomes out.3.json. No merge with an existing file
            // takes place in this case.
            if (fileCount > -1)
            {
                var tokens = fileName.Split('.');
                fileName = string.Join($".{fileCount}.", tokens);
            }
            else if (System.IO.File.Exists(fileName))
            {
                //In case of pagination - Merge all tables of that service
                string fileAsString = System.IO.File.ReadAllText(fileName);
                // Blank file content counts as no earlier data, so only the new response is
                // written.
                if (!string.IsNullOrWhiteSpace(fileAsString))
                    filedata = JsonUtils.DeserializeObject<Root>(fileAsString);
            }
            var dataSet = responseInfo.Data;
            if (filedata != null)
            {
                // Tables are merged by name. Rows of a table with the same name are appended by
                // position through ItemArray, so the column order must match; tables not yet
                // present are added as copies.
                foreach (DataTable dtNew in dataSet.Tables)
                {
                    bool isMerged = false;
                    foreach (DataTable dtExisting in filedata.Data.Tables)
                    {
                        if (dtExisting.TableName.Equals(dtNew.TableName))
                        {
                            foreach (DataRow r in dtNew.Rows)
                            {
                                dtExisting.Rows.Add(r.ItemArray);
                            }
                            isMerged = true;
                            break;
                        }
                    }
                    if (!isMerged)
                    {
                        DataTable dt = dtNew.Copy();
                        filedata.Data.Tables.Add(dt);
                    }
                }
                // The output has a single data property holding the merged dataset, the same shape
                // as the Root object read back above.
                JsonHelper.SerializeObjectToJSONAndSave(new
                {
                    data = filedata.Data
                }, fileName);
            }
            else
            {
                JsonHelper.SerializeObjectToJSONAndSave(new
                {
                    data = dataSet
                }, fileName);
            }
        }
        /// <summary>
        /// Checks error
        /// </summary>
        /// <param name="responseInfo"></param>
        /// <returns></returns>
        public static GAIError CheckError(APIResponseInfo responseInfo)
        {
            // A null response is reported as an error carrying the NoResponse message.
            var gaiError = new GAIError();
            if (responseInfo == null)
            {
                gaiError.HasError = true;
                gaiError.HttpError = new GAIHttpError() { Message = APIIntegrationErrorMsg.NoResponse };
                return gaiError;
            }
            // Only the first failed response is examined. If every response succeeded, or
            // Responses is null, the error object is returned as it was created.
            var errResp = responseInfo.Responses?.FirstOrDefault(res => !res.Response.IsSuccessStatusCode);
            if (errResp == null)
                return gaiError;
            // The body is read synchronously with .Result, which blocks until the content is
            // available.
            var resContent = errResp.Response.Content.ReadAsStringAsync().Result;
            try
            {
                // The error body is parsed as GAIHttpError. When parsing yields null, or the
                // message is blank, the name of the status code is used instead, e.g. NotFound for
                // 404.
                var httpResp = JsonUtils.DeserializeObject<GAIHttpError>(resContent);
                if (httpResp == null)
                { 
                    gaiError.HasError = true;
                    gaiError.HttpError = gaiError.HttpError ?? new GAIHttpError();
                    gaiError.HttpError.Message = string.IsNullOrWhiteSpace(gaiError.HttpError?.Message) ? errResp.Response.StatusCode.ToString() : gaiError.HttpError.Message; 
                    return gaiError;
                }
                gaiError.HasError = true;
                httpResp.Message = string.IsNullOrWhiteSpace(httpResp.Message) ? errResp.Response.StatusCode.ToString() : httpResp.Message;
                gaiError.HttpError = httpResp; 
            }
            catch (Exception ex)
            {
                // A body that cannot be parsed as error JSON is logged raw, and the message
                // combines both parts as Error:<exception message> - <body>.
                FileHelper.WriteToLogHelper(resContent, LogSubjects.ADIF, LogHelperType.Error);
                gaiError.HasError = true;
                gaiError.HttpError = gaiError.HttpError ?? new GAIHttpError();
                gaiError.HttpError.Message = "Error:"+ex.Message+" - "+ resContent ;
            }
            
            return gaiError;
        }

        /// <summary>
        /// Creates generic attribute dictionary.
        /// </summary>
        /// <param name="aCntx">The a CNTX.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static GenericAttributeDictionary CreateGenericAttributeDictionary(IAlfaContext aCntx, List<APIParameter> parameters)
        {
            var gAttribDictionary = new GenericAttributeDictionary();
            var genAttribManager = new GenericAttributeManager(aCntx);
            foreach (var param in parameters)
            {
                var attribute = new GenericAttribute(param.Name);
                attribute.TechName = param.Name;
                // Only mandatory parameters receive their default value, and only when it is not
                // blank; otherwise the attribute keeps its initial value.
                if (param.Mandatory)
                {
                    attribute.Value = string.IsNullOrWhiteSpace(param.StrDefaultValue) ? attribute.Value : param.StrDefaultValue;
                }
                // Value types without a case here, such as Integer or Time, leave the attribute
                // type as the constructor set it.
                switch (param.Type)
                {
                    case AlfaValueType.Boolean:
                        attribute.Type = AttributeType.Boolean;
                        break;
                    case AlfaValueType.DateTime:
                    case AlfaValueType.Date:
                        attribute.Type = AttributeType.DateTime;
                        break;
                    case AlfaValueType.String:
                        attribute.Type = AttributeType.String;
                        break;
                    case AlfaValueType.Text:
                        attribute.Type =AttributeType.Text;
                        break;
                    case AlfaValueType.Numeric:
                        attribute.Type = AttributeType.Real;
                        break;
                    case AlfaValueType.Real:
                        attribute.Type = AttributeType.Integer;
                        break;
                    case AlfaValueType.Reference:
                        attribute.Type = AttributeType.Reference;
                        break;
                    case AlfaValueType.StringArray:
                        attribute.Type = AttributeType.StringEnum;
                        // StringArray parameters become enum attributes whose choices are the
                        // entries of the default value; the choice dataset is set as ControlInfo
                        // before CreateValueDataSet is called.
                        var array = param.DefaultValue.ToStringArray();
                        var stringDataSet = aCntx.CreateStringDataSet(array, true);
                        stringDataSet.Select("");
                        attribute.ControlInfo = stringDataSet;
                        genAttribManager.CreateValueDataSet(attribute);
                        break;
                    default:
                        break;
                }
                // Attributes are keyed by TechName, which equals the parameter name.
                gAttribDictionary.Add(attribute.TechName, attribute);
            }
            return gAttribDictionary;
        }

        /// <summary>
        /// Creates presentation dataset for parametes recursive operation
        /// </summary>
        /// <returns></returns>
        public static AlfaDataSet CreateParameterPresentationDataSet(List<string> columnNames = null)
        {
            // Fixed layout: 0 ParameterName, 1 ParameterType, 2 Mandatory, 3
            // ParameterDefaultValue, 4 ParameterValue, 5 ReportColumn, 6 ClassProperty. The
            // parameter dataset builders write values and cells by these numbers.
            AlfaDataSet dataSet = new AlfaDataSet();
            dataSet.AddColumn("ParameterName", AlfaValueType.String, true);
            dataSet.AddColumn("ParameterType", AlfaValueType.String, true);
            dataSet.AddColumn("Mandatory", AlfaValueType.Boolean, true);
            dataSet.AddColumn("ParameterDefaultValue", AlfaValueType.String, true);
            dataSet.AddColumn("ParameterValue", AlfaValueType.String, true);
            dataSet.AddColumn("ReportColumn", AlfaValueType.String, true);
            dataSet.AddColumn("ClassProperty", AlfaValueType.String, true);
            dataSet.Info = new AlfaDataSetInfo();
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterDataSetColumn.ParameterName.Header), 0);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterDataSetColumn.ParameterType.Header), 1);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterDataSetColumn.Mandatory.Header), 2);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterDataSetColumn.ParameterDefaultValue.Header), 3);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterDataSetColumn.ParameterValue.Header), 4);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterDataSetColumn.ParameterReportColumn.Header), 5);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterDataSetColumn.ClassPropertyColumn.Header), dataSet.GetColIndex("ClassProperty"));
            // Each name in columnNames must be one of these seven columns, because its column info
            // is used without a null check.
            if (columnNames != null && columnNames.Count > 0)
            {
                foreach (var colname in columnNames)
                {
                    dataSet.GetColInfo(colname).IsVisible = false;
                }
            }
            return dataSet;
        }
        
        /// <summary>
        /// Fills resource
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="apiCntx"></param>
        /// <param name="dsResource"></param>
        public static void FillResource(IAlfaContext aCntx, APICntx apiCntx, AlfaDataSet dsResource)
        {
            // Nothing is filled when there is no context or no execution info.
            if (apiCntx == null || apiCntx.APIExecInfo == null)
                return;
            var opertionColIndex = dsResource.GetColIndex("Operation");
            var operationIdColIndex = dsResource.GetColIndex("OperationId");
            var inputTypeColIndex = dsResource.GetColIndex("InputType");
            foreach (var resource in apiCntx.APIExecInfo.GAIResourceList)
            {
                // An existing row with the same OperationId is updated in place; otherwise a new
                // row is added, so running this again does not duplicate resources.
                AlfaDataSetRow row = dsResource.FindRowByValue("OperationId", resource.OperationId) ?? dsResource.AddEmptyRow();

                //Gets method type
                OperationType opType = apiCntx.OAS.GetOperationType(resource.OperationId);
                // The operation type text is upper-cased, e.g. Post becomes POST.
                var strOperationType = opType.ToString().ToUpper();
                row.Values[opertionColIndex].Set(strOperationType);
                row.Values[operationIdColIndex].Set(resource.OperationId);
                row.Values[inputTypeColIndex].Set(resource.APIInputMapType.ToString());
            }
        }

        /// <summary>
        /// Gets ResMapList
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static AlfaDataSet GetResMapList(ResMapData data)
        {
            // An empty dataset is returned when there are no response mappings, or none for the
            // selected operation.
            AlfaDataSet dsResMapList = DataSetManager.CreateResMapListDataSet();
            if (data.ResMappings.Count == 0)
            {
                return dsResMapList;
            }
            List<ResponseMapping> resMaps = data.ResMappings[data.SelectedOperation];
            if (resMaps == null)
            {
                return dsResMapList;
            }
            foreach (var resMap in resMaps)
            {
                var row = dsResMapList.AddEmptyRow();
                // Only the mapped class name is written, into column 0.
                row.Values[0].Set(resMap.AlfaClassName);
            }
            return dsResMapList;
        }

        /// <summary>
        /// Gets value type of OAS parameter type
        /// </summary>
        /// <param name="oasParameterType"></param>
        /// <returns></returns>
        public static AlfaValueType GetAlfaValueType(string oasParameterType)
        {
            // Any other type, including object and array, maps to String.
            switch (oasParameterType)
            {
                case OpenAPISchemaType.String:
                    return AlfaValueType.String;
                case OpenAPISchemaType.Number:
                    return AlfaValueType.Numeric;//soem UI issue exists with AlfaValueType.Number
                case OpenAPISchemaType.Bool:
                    return AlfaValueType.Boolean;
                case OpenAPISchemaType.Integer:
                    return AlfaValueType.Real;//for backward compatibility Integer and Number with be AlfaValueType.Number
                default:
                    break;
            }
            return AlfaValueType.String;
        }
        /// <summary>
        /// gets caption of OpenApiParameter
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static AlfaStrValue GetAlfaParameterCaption(OpenApiParameter param)
        {
            // Uses the x-caption extension when it is present and not blank; otherwise the value
            // carries only the parameter name.
            var caption = GetParameterCaption(param);
            if (!string.IsNullOrWhiteSpace(caption))
            {
                return new AlfaStrValue(param.Name, caption);
            }
            else
            {
                return new AlfaStrValue(param.Name);
            }
        }

        /// <summary>
        /// Get the caption value from openApiparmeter extension
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string GetParameterCaption(OpenApiParameter param)
        {
            // The x-caption extension is read as an OpenApiString; without the extension the
            // result is null.
            if (param.Extensions.TryGetValue("x-caption", out IOpenApiExtension captionEx))
            {
                return ((captionEx as OpenApiString).Value);
            }
            return null;
        }

        /// <summary>
        /// Gets caption of APIParameter
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static AlfaStrValue GetParameterCaption(APIParameter param)
        {
            // The same rule applies to an APIParameter, using its Caption property.
            if (!string.IsNullOrWhiteSpace(param.Caption))
            {
                return new AlfaStrValue(param.Name, param.Caption);
            }
            else
            {
                return new AlfaStrValue(param.Name);
            }
        }

        /// <summary>
        /// Gets caption of AlfaProperty
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        public static AlfaStrValue GetAlfaPropertyCaption(string propertyName, OpenApiSchema property)
        {
            // Schema properties follow the same rule through GetPropertyCaption.
            var caption = GetPropertyCaption(property);
            if (!string.IsNullOrWhiteSpace(caption))
            {
                return new AlfaStrValue(propertyName, caption);
            }
            else
            {
                return new AlfaStrValue(propertyName);
            }
        }

        /// <summary>
        /// Gets caption of AlfaProperty
        /// </summary>
        /// <param name="name"></param>
        /// <param name="caption"></param>
        /// <returns></returns>
        public static AlfaStrValue GetAlfaPropertyCaption(string name, string caption)
        {
            // A blank caption falls back to a value holding only the name.
            if (!string.IsNullOrWhiteSpace(caption))
            {
                return new AlfaStrValue(name, caption);
            }
            else
            {
                return new AlfaStrValue(name);
            }
        }

        /// <summary>
        /// Gets property caption
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static string GetPropertyCaption(OpenApiSchema property)
        {
            if (property.Extensions.TryGetValue("x-caption", out IOpenApiExtension captionEx))
            {
                return ((captionEx as OpenApiString).Value);
            }
            return null;
        }

        /// <summary>
        /// Gets ADIF data type of OAS parameter type
        /// </summary>
        /// <param name="oasParameterType"></param>
        /// <returns></returns>
        public static ADIF_DataType GetAlfaADIFValueType(string oasParameterType)
        {
            // Differs from GetAlfaValueType: here Number maps to Real and Integer to Integer.
            // Unknown types also fall back to String.
            switch (oasParameterType)
            {
                case OpenAPISchemaType.String:
                    return ADIF_DataType.String;
                case OpenAPISchemaType.Number:
                    return ADIF_DataType.Real;
                case OpenAPISchemaType.Bool:
                    return ADIF_DataType.Boolean;
                case OpenAPISchemaType.Integer:
                    return ADIF_DataType.Integer;
                default:
                    break;
            }
            return ADIF_DataType.String;
        }

        /// <summary>
        /// Gets authentication XML document
        /// </summary>
        /// <param name="aCntx"></param>
        /// <returns></returns>
        public static AlfaXmlObject GetAuthenticationXML(IAlfaContext aCntx)
        {
            // A missing XML object raises AlfaSolutionException instead of returning null, so
            // callers never receive null.
            AlfaXmlObject xmlObject =CommonUtils.GetXmlObject(aCntx, "APIAuthenticationInfo");
            if (xmlObject == null)
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found."), "OAuthAuthenticationInfo"));
            return xmlObject;
        }
        /// <summary>
        /// Creates data set for parameter preview
        /// </summary>
        /// <returns></returns>
        public static AlfaDataSet CreateParamPreviewDataSet()
        {
            // Preview layout, in order: name, type, mandatory flag, default value, description,
            // sub-type and format.
            AlfaDataSet dataSet = new AlfaDataSet();
            dataSet.AddColumn("ParameterName", AlfaValueType.String);
            dataSet.AddColumn("ParameterType", AlfaValueType.String);
            dataSet.AddColumn("Mandatory", AlfaValueType.Boolean);
            dataSet.AddColumn("ParameterDefaultValue", AlfaValueType.String);
            dataSet.AddColumn("Description", AlfaValueType.String);
            dataSet.AddColumn("ParameterSubType", AlfaValueType.String);
            dataSet.AddColumn("ParameterFormat", AlfaValueType.String); 
            dataSet.Info = new AlfaDataSetInfo();
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterPreviewDataSetColumn.ParameterName.Header), 0);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterPreviewDataSetColumn.ParameterType.Header), 1);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterPreviewDataSetColumn.Mandatory.Header), 2);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterPreviewDataSetColumn.ParameterDefaultValue.Header), 3);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterPreviewDataSetColumn.ParameterDescColumn.Header), 4);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterPreviewDataSetColumn.ParameterSubType.Header), 5);
            dataSet.Info.CreateColInfo(ExtensionsTr.Tr(ParameterDataSetColumn.ParameterFormat.Header), 8);
            return dataSet;
        }

        /// <summary>
        /// Gets list of API reports
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="apiReportCategory"></param>
        /// <returns></returns>
        public static AlfaDataSet GetAPIReports(IAlfaContext aCntx, MMUseCaseManager.UseCases apiReportCategory)
        {  
            // Report categories are taken for the given use case in report scope, and every report
            // in those categories is returned as one dataset.
            AlfaStrArray categories = MMUseCaseManager.GetCategories(aCntx.ModelSource, apiReportCategory, MMUseCaseManager.Scopes.Report);
            return AlfaReportExtensions.GetReports(aCntx, categories).GetReportDataSet(); 
        }

        /// <summary>
        /// Gets http status of response info
        /// </summary>
        /// <param name="responseInfo"></param>
        /// <returns></returns>
        public static HttpStatus GetHttpStatus(ResponseInfo responseInfo)
        {
            // Takes a snapshot of the request URL, the final request URI, the status and the body;
            // the body is read synchronously, so the call blocks until the content is in.
            var httpStatus = new HttpStatus
            {
                RequestUrl = responseInfo.RequestUrl,
                ResponseRequestUrl = responseInfo.Response.RequestMessage.RequestUri.OriginalString,
                HttpStatusCode = responseInfo.Response.StatusCode,
                ResponseContent = responseInfo.Response.Content.ReadAsStringAsync().Result,
                ActualResponse = responseInfo.Response
            };
            return httpStatus;
        }

        /// <summary>
        /// Gets http status string of response info
        /// </summary>
        /// <param name="responseInfo"></param>
        /// <returns></returns>
        public static string GetHttpStatusString(ResponseInfo responseInfo)
        {
            HttpStatus httpStatus = new HttpStatus
            {
                RequestUrl = responseInfo.RequestUrl,
                ResponseRequestUrl = responseInfo.Response.RequestMessage.RequestUri.OriginalString,
                HttpStatusCode = responseInfo.Response.StatusCode,
                ResponseContent = responseInfo.Response.Content.ReadAsStringAsync().Result,
                ActualResponse = responseInfo.Response
            };
            // Same snapshot as GetHttpStatus, serialized to a JSON string.
            string msg = JsonUtils.SerializeObject(httpStatus); 
            return msg;
        }


        /// <summary>
        /// Logs request and response to log helper
        /// </summary>
        /// <param name="responseInfo"></param>
        /// <param name="ologSub"></param>
        /// <param name="logHelptype"></param>
        public static void WriteToLogHelper(ResponseInfo responseInfo, LogSubjects ologSub = LogSubjects.ADIF, LogHelperType logHelptype = LogHelperType.Info, bool checkLevel = true)
        {
            string msg = string.Empty;
            // Every branch logs the same serialized HTTP status; only the log level differs, and
            // an unknown type logs at info level.
            switch (logHelptype)
            {
                case LogHelperType.Warning:
                    msg = JsonUtils.SerializeObject(GetHttpStatus(responseInfo)); 
                    LogHelper.WriteWarning(ologSub,msg);
                    break;
                case LogHelperType.Error:
                    msg = JsonUtils.SerializeObject(GetHttpStatus(responseInfo));
                    LogHelper.WriteError(ologSub, msg);
                    break;
                case LogHelperType.Debug:
                    msg = JsonUtils.SerializeObject(GetHttpStatus(responseInfo));
                    LogHelper.WriteDebug(ologSub, msg);
                    break;
                case LogHelperType.Info:
                    msg = JsonUtils.SerializeObject(GetHttpStatus(responseInfo));
                    LogHelper.WriteInfo(ologSub, msg);
                    break;
                default:
                    msg = JsonUtils.SerializeObject(GetHttpStatus(responseInfo));
                    LogHelper.WriteInfo(ologSub, msg);
                    break;
            }
        }
        #region PRIVATE FUNCTION(s)

        /// <summary>
        /// Fills one cloned request body from report datasets named by reference, processing
        /// content mappings in list order. Non-array mappings set leaf values. Array mappings
        /// either append primitive values, or grow an array of objects to one element per secondary
        /// report row and tag each element with an AID property. Later non-array mappings with a
        /// secondary report select elements by that AID, so an array mapping has to come before the
        /// field mappings that target its elements.
        /// </summary>
        public static void FillReportData(AlfaReference rowRef, List<ContentMapping> contentMappings, JToken output, List<AlfaDataSet> dsFilters)
        {
            foreach (var cMap in contentMappings)
            {
                // Non-array parameters are filled only when a report column is mapped.
                if (!cMap.ParameterType.Equals(OpenAPISchemaType.Array))
                {
                    if (!string.IsNullOrWhiteSpace(cMap.ReportColumn))
                    {
                        // Without a secondary report, the value comes from the primary report row
                        // whose reference equals rowRef, the filter row this body is being built
                        // for.
                        if (AlfaReference.IsNullOrEmpty(cMap.SecondaryReport))
                        {
                            var dsFilter = dsFilters.FirstOrDefault(f => f.Name.Equals(cMap.PrimaryReport.ToString()));
                            if (dsFilter != null && dsFilter.Rows.Count != 0)
                            {
                                var parameterValue = dsFilter.Rows.FindRowByReference(rowRef)?.GetString(dsFilter.GetColIndex(cMap.ReportColumn));
                                // The first [*] is pinned to [0], e.g. $.items[*].name becomes
                                // $.items[0].name, so only the first element's field is set; every
                                // JValue matched receives the value as a string, or null when no
                                // row matched.
                                var parameterToSearch = cMap.ParameterPath.ReplaceNthOccurance("[*]", "[0]", 1);
                                foreach (var val in output.SelectTokens(parameterToSearch))
                                {
                                    var temp = val as JValue;
                                    if (temp != null)
                                    {
                                       
                                        temp.Value = parameterValue;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With a secondary report, each value in the primary report's
                            // PrimaryReportColumn acts as an id, and the secondary rows whose
                            // SecondaryReportColumn holds that id supply the values.
                            var pDsFilter = dsFilters.FirstOrDefault(f => f.Name.Equals(cMap.PrimaryReport.ToString()));
                            var sDsFilter = dsFilters.FirstOrDefault(f => f.Name.Equals(cMap.SecondaryReport.ToString()));
                            //Get value of primary report column
                            var allRowIds = pDsFilter.GetAllColData(cMap.PrimaryReportColumn);
                            for (int i = 0; i < allRowIds.Count; i++)
                            {
                                //find the rows in all the rows of default report filter on value of AID/cMap.ReportColumn
                                var dsFilterRows = sDsFilter.FindRowsByValue(cMap.SecondaryReportColumn, allRowIds[i]);
                                if (dsFilterRows != null && dsFilterRows.Count != 0)
                                {
                                    int k = 0;
                                    // The last * becomes an AID filter: $.lines[*].qty with id 42
                                    // becomes $.lines[?(@.AID=='42')].qty, so only elements tagged
                                    // with that AID by an earlier array mapping match. The k-th
                                    // match takes the k-th secondary row's value.
                                    var parameterToSearch = cMap.ParameterPath.ReplaceLastOccurrence("*", $"?(@.AID=='{allRowIds[i].Datum}')");
                                    foreach (var val in output.SelectTokens(parameterToSearch))
                                    {
                                        var paramToFill = val as JValue;
                                        var parameterValue = dsFilterRows[k].GetString(sDsFilter.GetColIndex(cMap.ReportColumn));
                                        if (paramToFill != null)
                                        {
                                            paramToFill.Value = parameterValue;
                                        }
                                        k++;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Array parameters without a secondary report: a path with a single [*] is
                    // treated as a list of primitives, and anything deeper as a value inside
                    // nested arrays.
                    if (AlfaReference.IsNullOrEmpty(cMap.SecondaryReport))
                    {
                        var dsFilter = dsFilters.FirstOrDefault(f => f.Name.Equals(cMap.PrimaryReport.ToString()));
                        if (cMap.ParameterPath.StringOccurencesCount("[*]").Count == 1)//List contains only primitives
                        {
                            string keyPath = cMap.ParameterPath;
                            // $.tags[*] becomes $.tags. The array found there gets every value of
                            // the report column appended, taken from all rows of the primary
                            // dataset, not only from the current row.
                            keyPath = cMap.ParameterPath.ReplaceLastOccurrence("[*]", "");
                            var foundProperties = output.SelectTokens(keyPath);
                            if (foundProperties.Count()>0)
                            {
                                var jArray = foundProperties.First() as JArray;
                                if (jArray != null)
                                {
                                    foreach (AlfaValue column in dsFilter.GetAllColData(cMap.ReportColumn))
                                    {
                                        jArray.Add(column.Datum);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Deeper paths pin the first [*] to [0] and strip the last one, e.g.
                            // $.items[*].codes[*] becomes $.items[0].codes. A scalar found there
                            // is set to the row's value; an array is replaced by the value parsed
                            // as JSON array text, which must therefore be a valid array.
                            var parameterValue = dsFilter.Rows.FindRowByReference(rowRef)?.GetString(dsFilter.GetColIndex(cMap.ReportColumn));
                            var parameterToSearch = cMap.ParameterPath.ReplaceNthOccurance("[*]", "[0]", 1);
                            parameterToSearch = parameterToSearch.ReplaceLastOccurrence("[*]", "");
                            foreach (var oasRequestbody in output.SelectTokens(parameterToSearch))
                            {
                                var temp = oasRequestbody as JValue;
                                if (temp != null)
                                {
                                    temp.Value = parameterValue;
                                }
                                else if(oasRequestbody is JArray)
                                {
                                    var arr = JArray.Parse(parameterValue);
                                    oasRequestbody.Replace(arr);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Array of objects fed by a secondary report: the secondary rows for all
                        // primary ids are gathered first, and their total count is the number of
                        // array elements needed.
                        var pDsFilter = dsFilters.FirstOrDefault(f => f.Name.Equals(cMap.PrimaryReport.ToString()));
                        var sDsFilter = dsFilters.FirstOrDefault(f => f.Name.Equals(cMap.SecondaryReport.ToString()));//All rows should be considered
                        var allPrimaryRowIds = pDsFilter.GetAllColData(cMap.PrimaryReportColumn);
                        AlfaDataSetRowArray secondaryDsFilterRows = new AlfaDataSetRowArray();
                        foreach (AlfaValue id in allPrimaryRowIds)
                        {
                            secondaryDsFilterRows.AddRange(sDsFilter.FindRowsByValue(cMap.SecondaryReportColumn, id));
                        }
                        int pathLevels;
                        {
                            string keyPath = cMap.ParameterPath;
                            // pathLevels counts the non-empty pieces around [*]: $.lines[*] gives
                            // 1 and $.orders[*].lines[*] gives 2.
                            pathLevels = keyPath.Split(new string[] { "[*]" }, StringSplitOptions.RemoveEmptyEntries).Count();
                            if (pathLevels > 1)
                            {
                                foreach (AlfaValue id in allPrimaryRowIds)
                                {
                                    // For nested arrays, the outer wildcard (occurrence pathLevels
                                    // - 1) becomes an AID filter for each primary id, e.g.
                                    // $.orders[?(@.AID=='7')].lines[*]. The inner array is padded
                                    // by placing its first element after the last until it reaches
                                    // the gathered secondary row count; AddAfterSelf adds a copy
                                    // because that element already has a parent.
                                    keyPath = cMap.ParameterPath.ReplaceNthOccurance("*", $"?(@.AID=='{id.Datum}')", pathLevels - 1);
                                    var foundProperties = output.SelectTokens(keyPath);
                                    var missingCount = secondaryDsFilterRows.Count - foundProperties.Count();
                                    if (missingCount > 0)
                                    {
                                        do
                                        {
                                            output.SelectTokens(keyPath).Last().AddAfterSelf(foundProperties.First());
                                            missingCount--;
                                        } while (missingCount > 0);

                                    }
                                }
                                // The second pass tags the found elements with an AID property
                                // whose value is taken from the secondary rows.
                                var allSecondaryPrimaryRowIds = sDsFilter.GetAllColData(cMap.SecondaryReportColumn);
                                //Remove duplicated entities
                                List<string> alreadyInserted = new List<string>();
                                foreach (AlfaValue id in allSecondaryPrimaryRowIds)
                                {
                                    keyPath = cMap.ParameterPath.ReplaceNthOccurance("*", $"?(@.AID=='{id.Datum}')", pathLevels - 1);
                                    var foundProperties = output.SelectTokens(keyPath);
                                    foreach (var oasRequestbody in foundProperties)
                                    {
                                        var temp = oasRequestbody as JObject;
                                        if (temp != null)
                                        {
                                            var dsFilterRows = sDsFilter.FindRowsByValue(sDsFilter.GetColIndex(cMap.SecondaryReportColumn), id);
                                            if (dsFilterRows != null && dsFilterRows.Count != 0)
                                            {
                                                foreach (var row in dsFilterRows)
                                                {
                                                    string value = row.GetString(sDsFilter.GetColIndex(cMap.SecondaryReportColumn));
                                                    // A value can be given out again only while the
                                                    // number of times it was given differs from the
                                                    // number of secondary rows that carry it, so each id
                                                    // goes to one element per row. Once one AID is
                                                    // added, the element is done.
                                                    if (!alreadyInserted.Contains(value) ||
                                                        alreadyInserted.Where(s => s == value).Count() != dsFilterRows.Count)
                                                    {
                                                        alreadyInserted.Add(value);
                                                        temp.Add("AID", value);
                                                        break; ;
                                                    }
                                                }

                                            }


                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Single-level array: the array at the mapping path itself is
                                // padded in the same way, to the number of secondary rows.
                                var foundProperties = output.SelectTokens(keyPath);
                                var missingCount = secondaryDsFilterRows.Count - foundProperties.Count();
                                if (missingCount > 0)
                                {
                                    do
                                    {
                                        output.SelectTokens(keyPath).Last().AddAfterSelf(foundProperties.First());
                                        missingCount--;
                                    } while (missingCount > 0);

                                }
                                var allSecondaryPrimaryRowIds = sDsFilter.GetAllColData(cMap.SecondaryReportColumn);
                                List<string> alreadyInserted = new List<string>();
                                // Each array element gets one AID. Primary ids are tried in order,
                                // the first secondary value still available under the count rule
                                // above is used, and the search for that element then stops.
                                foreach (JToken oasRequestbody in output.SelectTokens(cMap.ParameterPath))
                                {
                                    var temp = oasRequestbody as JObject;
                                    if (temp != null)
                                    {
                                        bool IsAdded = false;
                                        foreach (AlfaValue id in allPrimaryRowIds)
                                        {
                                            var dsFilterRows = sDsFilter.FindRowsByValue(sDsFilter.GetColIndex(cMap.SecondaryReportColumn), id);
                                            if (dsFilterRows != null && dsFilterRows.Count != 0)
                                            {
                                                foreach (var row in dsFilterRows)
                                                {
                                                    string value = row.GetString(sDsFilter.GetColIndex(cMap.SecondaryReportColumn));
                                                    if (!alreadyInserted.Contains(value) ||
                                                        alreadyInserted.Where(s => s == value).Count() != dsFilterRows.Count)
                                                    {
                                                        alreadyInserted.Add(value);
                                                        temp.Add("AID", value);
                                                        IsAdded = true;
                                                        break; ;
                                                    }

                                                }
                                                if (IsAdded)
                                                {
                                                    IsAdded = false;
                                                    break;
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Re fills report columns to export to report
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="rows"></param>
        /// <param name="dsReportColumns"></param>
        public static void ReFillReportColumns(IAlfaContext aCntx, AlfaDataSetRowArray rows, AlfaDataSet dsReportColumns)
        {
            // Rebuilds the report-column choice cells of a mapping tree after a report selection
            // changes. dsReportColumns is the current column list; when an array row has a
            // secondary report chosen, it is replaced by that report's columns for the rest of
            // this call, including later sibling rows and the subtree.
            if (rows == null)
            {
                dsReportColumns = null;
                return;
            }
            foreach (var row in rows)
            {
                var parameterType = row.GetString(ExportReportMappingDataSetColumn.ParameterType.Index);
                if (parameterType.Equals(OpenAPISchemaType.Array))
                {
                    // Array rows get a fresh, read-only PrimaryReportColumn choice cell, which
                    // becomes editable only once a secondary report is chosen.
                    row.RemoveCellInfo(ExportReportMappingDataSetColumn.PrimaryReportColumn.Index);
                    row.CreateCellInfo(ExportReportMappingDataSetColumn.PrimaryReportColumn.Index, dsReportColumns).ReadOnly = true;
                    var secondaryReport = row.GetString(ExportReportMappingDataSetColumn.SecondaryReport.Index);
                    AlfaReport report = null;
                    if (!string.IsNullOrWhiteSpace(secondaryReport))
                    {
                        // The secondary report is loaded from its stored text to obtain its column
                        // names, which fill the SecondaryReportColumn choices.
                        report = aCntx.ModelSource.ReportManager.GetReport(secondaryReport);
                        var dsReport = aCntx.GetReportValueDataSet(report.Reference, 60000);
                        var reportRangeColNames = dsReport.Columns;

                        dsReportColumns = aCntx.CreateStringDataSet(reportRangeColNames, false);
                        row.CreateCellInfo(ExportReportMappingDataSetColumn.SecondaryReportColumn.Index,dsReportColumns);
                        row.GetCellInfo(ExportReportMappingDataSetColumn.PrimaryReportColumn.Index).ReadOnly = false;
                    }
                    if (row.Rows != null && row.Rows.Count > 0)
                    {
                        // Children take over the array row's PrimaryReport. Nested array children
                        // take the secondary report's reference instead, or null when none is
                        // chosen.
                        secondaryReport = row.GetString(ExportReportMappingDataSetColumn.PrimaryReport.Index);
                        foreach (var childRow in row.Rows)
                        {
                            childRow.Values[ExportReportMappingDataSetColumn.PrimaryReport.Index].Set(secondaryReport);
                            parameterType = childRow.GetString(ExportReportMappingDataSetColumn.ParameterType.Index);
                            if (parameterType.Equals(OpenAPISchemaType.Array))
                            {
                                childRow.Values[ExportReportMappingDataSetColumn.PrimaryReport.Index].Set(report?.Reference?.ToString());
                            }
                        }
                        ReFillReportColumns(aCntx, row.Rows, dsReportColumns);
                    }
                }
                // When parameterType, which the array block above may have reassigned from a child
                // row, reads object, the row only recurses; otherwise its ReportColumn choice cell
                // is replaced with the current column list.
                if (parameterType.Equals(OpenAPISchemaType.Object))
                {
                    if (row.Rows != null && row.Rows.Count > 0)
                    {
                        ReFillReportColumns(aCntx, row.Rows, dsReportColumns);
                    }
                }
                else
                {
                    //primary report cellinformation
                    row.RemoveCellInfo(ExportReportMappingDataSetColumn.ParameterReportColumn.Index);
                    row.CreateCellInfo(ExportReportMappingDataSetColumn.ParameterReportColumn.Index, dsReportColumns);
                }
            }
        }


        /// <summary>
        /// Adds tables of one dataset to another dataset
        /// </summary>
        /// <param name="dsTo"></param>
        /// <param name="tables"></param>
        public static void AddTableToDataSet(DataSet dsTo, List<DataTable> tables)
        {
            // Merges by table name as SaveFile does: rows of a table with the same name are
            // appended by position from ItemArray, so the column order must match. Other tables
            // are added as copies, because a DataTable can belong to only one DataSet.
            foreach (DataTable dtNew in tables)
            {
                bool isMerged = false;
                foreach (DataTable dtExisting in dsTo.Tables)
                {
                    if (dtExisting.TableName.Equals(dtNew.TableName))
                    {
                        foreach (DataRow r in dtNew.Rows)
                        {
                            dtExisting.Rows.Add(r.ItemArray);
                        }
                        isMerged = true;
                        break;
                    }
                }
                if (!isMerged)
                {
                    DataTable dt = dtNew.Copy();
                    dsTo.Tables.Add(dt);
                }
            }
        }

        /// <summary>
        /// Gets operation of a resource
        /// </summary>
        /// <param name="OAS"></param>
        /// <param name="RPXml"></param>
        /// <param name="x_resource"></param>
        /// <returns></returns>
        public static KeyValuePair<OperationType, OpenApiOperation> GetOperation(OpenApiDocument OAS, APIResponseProcess RPXml, string x_resource)
        {
            // The path is chosen by the value of its resource extension. The RP config must list
            // the same resource name, and its OperationId picks the operation within that path;
            // without an RP entry, a default pair (Key Get, Value null) is returned.
            var selectedPath = OAS.Paths.FirstOrDefault(s => s.Value.Extensions.TryGetValue(ExtensionProperties.Resource, out IOpenApiExtension resource)
                                        && x_resource.Equals((resource as OpenApiString).Value));
            var importResource = RPXml.Resources.Resource.FirstOrDefault(r => r.Name.Equals(x_resource));
            if (importResource == null)
            {
                return default(KeyValuePair<OperationType, OpenApiOperation>);
            }
            var operation = selectedPath.Value.Operations.FirstOrDefault
                (s => s.Value.OperationId != null && s.Value.OperationId.Equals(importResource.OperationId));
            return operation;
        }

        /// <summary>
        /// Gets operation by resource
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="x_resource"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static KeyValuePair<OperationType, OpenApiOperation> GetOperation(OpenApiDocument docOAS, string x_resource, string operationId)
        {
            // Returns a default pair when no path carries the resource extension; otherwise the
            // operation with the given id in that path, or a default pair if none matches.
            var selectedPath = docOAS.Paths.FirstOrDefault(s => s.Value.Extensions.TryGetValue(ExtensionProperties.Resource, out IOpenApiExtension resource)
                                        && x_resource.Equals((resource as OpenApiString).Value));
            if (selectedPath.Value == null)
            {
                return default(KeyValuePair<OperationType, OpenApiOperation>);
            }
            var operation = selectedPath.Value.Operations.FirstOrDefault
                (s => s.Value.OperationId != null && s.Value.OperationId.Equals(operationId));
            return operation;
        }

        /// <summary>
        /// Gets only operation value in the given path
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="x_resource"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static OpenApiOperation GetOnlyOperation(OpenApiDocument docOAS, string x_resource, string operationId)
        {
            // Same lookup as GetOperation, returning only the operation, or null.
            var selectedPath = docOAS.Paths.FirstOrDefault(s => s.Value.Extensions.TryGetValue(ExtensionProperties.Resource, out IOpenApiExtension resource)
                                       && x_resource.Equals((resource as OpenApiString).Value));
            if (selectedPath.Value == null)
            {
                return null;
            }
            var operation = selectedPath.Value.Operations.FirstOrDefault
                               (s => s.Value.OperationId != null && s.Value.OperationId.Equals(operationId));
            return operation.Value;
        }

        /// <summary>
        /// Gets operation value from the document based on rest method
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="resource"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static OpenApiOperation GetOperationByResourceMethod(OpenApiDocument docOAS, string resource, RestMethod method)
        {
            // The path is matched by its exact key, not by the resource extension.
            var path = docOAS.Paths.FirstOrDefault(s => s.Key.Equals(resource));
            if (path.Equals((default(KeyValuePair<string, OpenApiPathItem>))) || path.Value == null)
            {
                return null;
            }
            OpenApiOperation operation = null;
            switch (method)
            {
                case RestMethod.POST:
                    // The Operations dictionary indexer throws KeyNotFoundException when the path
                    // has no operation for that method; methods without a case return null.
                    operation = path.Value.Operations[OperationType.Post];
                    break;
                case RestMethod.PUT:
                    operation = path.Value.Operations[OperationType.Put];
                    break;
                case RestMethod.PATCH:
                    operation = path.Value.Operations[OperationType.Patch];
                    break;
                case RestMethod.GET:
                    operation = path.Value.Operations[OperationType.Get];
                    break;
                case RestMethod.DELETE:
                    operation = path.Value.Operations[OperationType.Delete];
                    break;
            }
            return operation;
        }

        /// <summary>
        /// Gets operation value from the document based on operation type
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="resource"></param>
        /// <param name="operationType"></param>
        /// <returns></returns>
        public static OpenApiOperation GetOperationByResourceMethod(OpenApiDocument docOAS, string resource, OperationType operationType)
        {
            // Same as the RestMethod overload, but switched directly on OperationType.
            var path = docOAS.Paths.FirstOrDefault(s => s.Key.Equals(resource));
            if (path.Equals((default(KeyValuePair<string, OpenApiPathItem>))) || path.Value == null)
            {
                return null;
            }
            OpenApiOperation operation = null;
            switch (operationType)
            {
                case OperationType.Post:
                    operation = path.Value.Operations[OperationType.Post];
                    break;
                case OperationType.Put:
                    operation = path.Value.Operations[OperationType.Put];
                    break;
                case OperationType.Patch:
                    operation = path.Value.Operations[OperationType.Patch];
                    break;
                case OperationType.Get:
                    operation = path.Value.Operations[OperationType.Get];
                    break;
                case OperationType.Delete:
                    operation = path.Value.Operations[OperationType.Delete];
                    break;
            }
            return operation;
        }
        /// <summary>
        /// Gets operation type. This we have to use when intersting data purely through message
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="x_resource"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static KeyValuePair<OperationType, OpenApiOperation> GetOperationInfoById(OpenApiDocument docOAS,string x_resource, string operationId)
        {
            // The three-argument form searches only the path whose resource extension matches,
            // while the two-argument overload searches all paths.
            var selectedPath = docOAS.Paths.FirstOrDefault(s => s.Value.Extensions.TryGetValue(ExtensionProperties.Resource, out IOpenApiExtension resource)
                                            && x_resource.Equals((resource as OpenApiString).Value));
            if (selectedPath.Value == null)
            {
                return default;
            }
            var operation = selectedPath.Value.Operations.FirstOrDefault
                (s => s.Value.OperationId != null && s.Value.OperationId.Equals(operationId));
            return operation;
        }

        /// <summary>
        /// Gets Operation by method
        /// </summary>
        /// <param name="OAS"></param>
        /// <param name="x_resource"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static OpenApiOperation GetOperationByMethod(OpenApiDocument OAS, string x_resource, RestMethod method)
        {
            // The path is found by its resource extension, then the operation for the method
            // through the dictionary indexer, which throws when that method is absent.
            var selectedPath = OAS.Paths.FirstOrDefault(s => s.Value.Extensions.TryGetValue(ExtensionProperties.Resource, out IOpenApiExtension resource)
                                            && x_resource.Equals((resource as OpenApiString).Value));
            if (selectedPath.Value == null)
            {
                return null;
            }
            OpenApiOperation operation = null;
            switch (method)
            {
                case RestMethod.GET:
                    operation = selectedPath.Value.Operations[OperationType.Get];
                    break;
                case RestMethod.POST:
                    operation = selectedPath.Value.Operations[OperationType.Post];
                    break;
                case RestMethod.PATCH:
                    operation = selectedPath.Value.Operations[OperationType.Patch];
                    break;
                case RestMethod.PUT:
                    operation = selectedPath.Value.Operations[OperationType.Put];
                    break;
                case RestMethod.DELETE:
                    operation = selectedPath.Value.Operations[OperationType.Delete];
                    break;
            }
            return operation;
        }

        /// <summary>
        /// Creates dictionary of active x-operations and its Ids
        /// </summary>
        /// <param name="docOAS"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetXOperationWithIds(OpenApiDocument docOAS)
        {
            // Includes only operations whose operation extension equals the text of
            // OperationStatus.Active, mapped from operation id to upper-case method, e.g. getItems
            // to GET. A repeated operation id makes Dictionary.Add throw.
            var dicXOperation = new Dictionary<string, string>();
            var paths = docOAS.Paths.Select(s => s.Value).ToList();
            foreach (var path in paths)
            {
                foreach (var method in path.Operations.Keys)
                {
                    var operation = path.Operations[method];
                    if (operation.Extensions.TryGetValue(ExtensionProperties.Operation, out IOpenApiExtension op))
                    {
                        if ((op as OpenApiString).Value.Equals((OperationStatus.Active).ToString()))
                        {
                            dicXOperation.Add(operation.OperationId, method.ToString().ToUpper());
                        }
                    }
                }
            }
            return dicXOperation;
        }

        /// <summary>
        /// Get all OpenApiOperations
        /// </summary>
        /// <param name="docOAS"></param>
        /// <returns></returns>
        public static List<OperationInfo> GetAllOperationInfo(OpenApiDocument docOAS)
        {
            // Lists every operation of every path without filtering by status; the method goes
            // through ConvertRestMethod, so types without a case there appear as GET.
            var operationInfoList = new List<OperationInfo>();
            var paths = docOAS.Paths.Select(s => s.Value).ToList();
            foreach (var path in docOAS.Paths.Keys)
            {
                var pathValue = docOAS.Paths[path];
                foreach (var method in pathValue.Operations.Keys)
                {
                    var operation = pathValue.Operations[method];
                    var oInfo = new OperationInfo
                    {
                        Reource = path,
                        Method = RestApiUtilityManager.ConvertRestMethod(method),
                        OperationId = operation.OperationId
                    };
                    operationInfoList.Add(oInfo);
                }
            }
            return operationInfoList;
        }

        /// <summary>
        /// Get all Operation Ids
        /// </summary>
        /// <param name="docOAS"></param>
        /// <returns></returns>
        public static List<string> GetAllOperationIds(OpenApiDocument docOAS)
        {
            // Operations with a blank id are skipped.
            var operationIds = new List<string>();
            var paths = docOAS.Paths.Select(s => s.Value).ToList();
            foreach (var path in paths)
            {
                foreach (var method in path.Operations.Keys)
                {
                    var operation = path.Operations[method];
                    if (!string.IsNullOrWhiteSpace(operation.OperationId))
                    {
                        operationIds.Add(operation.OperationId);
                    }

                }
            }
            return operationIds;
        }
        /// <summary>
        /// Gets OpenApiOperation by operationId
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static OpenApiOperation GetOperationById(OpenApiDocument docOAS, string operationId)
        {
            // Returns the first operation in any path with that id, or null when there is none.
            var operation = docOAS.Paths.Select(s => s.Value).ToList().SelectMany(i => i.Operations.Values)
                .FirstOrDefault(op => op.OperationId != null && op.OperationId.Equals(operationId));
            return operation;
        }
         /// <summary>
        /// Gets all paths
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static List<string> GetPaths(OpenApiDocument docOAS,string tag)
        {
            // With a tag, keeps the paths where any operation carries a tag of that name; without
            // one, returns all path keys. A null document or path set gives null.
            if (!string.IsNullOrWhiteSpace(tag))
            {
                return docOAS?.Paths?.Where(p => p.Value.Operations.Any(op => op.Value.Tags.Any(t => t.Name.Equals(tag))))
                .Select(s => s.Key).ToList();
            }
            return docOAS?.Paths?.Select(s => s.Key).ToList();
        }

        #region Find Resource, Path, Operation
        /// <summary>
        /// Gets resource
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="x_resource"></param>
        /// <returns></returns>
        public static KeyValuePair<string, OpenApiPathItem> GetPathByResource(OpenApiDocument docOAS, string x_resource)
        {
            // Returns a default pair (null key and value) when no path carries the resource
            // extension value.
            var selectedPath = docOAS.Paths.FirstOrDefault(s => s.Value.Extensions.TryGetValue(ExtensionProperties.Resource, out IOpenApiExtension resource)
                                        && x_resource.Equals((resource as OpenApiString).Value));
            return selectedPath;
        }

        /// <summary>
        /// Gets path and value for given operation id
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static KeyValuePair<string, OpenApiPathItem> GetPathByOperationId(OpenApiDocument docOAS, string operationId)
        {
            // Returns the first path holding an operation with that id, or a default pair when
            // there is none.
            KeyValuePair<string, OpenApiPathItem> selectedPath = docOAS.Paths.FirstOrDefault(s => s.Value.Operations.Any(op =>
             op.Value.OperationId != null && op.Value.OperationId.Equals(operationId)));
            return selectedPath;
        }

        /// <summary>
        /// Gets operation from document by resource name and method
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="path"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static OpenApiOperation GetOperationByMethod(OpenApiDocument docOAS, string path, string method)
        {
            // The method text is converted to OperationType with ToEnum, and the path is matched
            // by exact key; the indexer requires the operation to exist.
            var operationType = method.ToEnum<OperationType>();
            var selectedPath = docOAS.Paths.FirstOrDefault(p => p.Key.Equals(path));
            var operation = selectedPath.Value.Operations[operationType];
            return operation;
        }
        /// <summary>
        /// Gets operation type. This we have to use when intersting data purely through message
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static KeyValuePair<OperationType, OpenApiOperation> GetOperationInfoById(OpenApiDocument docOAS, string operationId)
        {
            // Searches every path. A missing id yields default, whose Key is OperationType.Get and
            // whose Value is null, which callers such as AddAdditionalColumns then treat as GET.
            var operation = docOAS.Paths.Select(s => s.Value).ToList()
                .SelectMany(i => i.Operations)
                .FirstOrDefault(op => op.Value.OperationId != null && op.Value.OperationId.Equals(operationId));
            return operation;

        }



        #endregion

        /// <summary>
        /// Gets OAuth2 access token
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="dbCon"></param>
        /// <returns></returns>
        public static APIResponseInfo GetOAuth2AccessToken(IAlfaContext aCntx, GAIDBConnection dbCon)
        {
            // Only OAuth2 connections request a token; other types get an empty response info with
            // no error set.
            APIResponseInfo responseInfo = new APIResponseInfo();
            Authentication authInfo = dbCon.XMLConnection.Auth;
            if (authInfo.Type != AlfaSecuritySchemeType.OAuth2)
                return responseInfo;
            RestApiManager restApiClient = new RestApiManager(aCntx, dbCon.XMLConnection.ActiveProxyInfo);
            // The authorization-code flow is validated first, so a missing client id, secret or
            // callback URL is reported without any HTTP call.
            if (authInfo.Type == AlfaSecuritySchemeType.OAuth2 && authInfo.Flow == OAuth2Flow.AuthorizationCode)
            {
                responseInfo = ValidateOAuth2TokenRequest(authInfo);
                if (responseInfo.HasError)
                {
                    return responseInfo;
                }
            }
            responseInfo = restApiClient.GetOAuth2Token(aCntx, authInfo);
            return responseInfo;
        }
        /// <summary>
        /// For custom OAuth connections, the caller's RestApiManager fetches the token and is then
        /// cleared; other auth types return an empty response info.
        /// </summary>
        public static APIResponseInfo GetCustomOAuthAccessToken(RestApiManager manager, IAlfaContext aCntx, GAIDBConnection dbCon)
        {
            APIResponseInfo responseInfo = new APIResponseInfo();
            Authentication authInfo = dbCon.XMLConnection.Auth;
            if (authInfo.Type != AlfaSecuritySchemeType.OAuth)
                return responseInfo;
            responseInfo = manager.GetCustomOAuthToken(aCntx, authInfo);
            manager.Clear();
            return responseInfo;
        }

        /// <summary>
        /// Each missing field sets both error flags. When several fields are missing, the message
        /// of the last failing check is kept, in the order client id, secret, callback URL.
        /// </summary>
        public static APIResponseInfo ValidateOAuth2TokenRequest(Authentication auth)
        {
            APIResponseInfo responseInfo = new APIResponseInfo();
            if (string.IsNullOrWhiteSpace(auth.ClientId))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid client id.";
            }
            if (string.IsNullOrWhiteSpace(auth.ClientSecret))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid client secret.";
            }
            if (string.IsNullOrWhiteSpace(auth.CallBackURL))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid call back URL.";
            }
            return responseInfo;
        }

        /// <summary>
        /// Same checks as ValidateOAuth2TokenRequest, used before a refresh in the
        /// authorization-code flow.
        /// </summary>
        public static APIResponseInfo ValidateOAuth2RefreshTokenRequest(Authentication auth)
        {
            APIResponseInfo responseInfo = new APIResponseInfo();
            if (string.IsNullOrWhiteSpace(auth.ClientId))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid client id.";
            }
            if (string.IsNullOrWhiteSpace(auth.ClientSecret))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid client secret.";
            }
            if (string.IsNullOrWhiteSpace(auth.CallBackURL))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid call back URL.";
            }
            return responseInfo;
        }
        /// <summary>
        /// Refreshes OAuth2 access token
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="dbCon"></param>
        /// <returns></returns>
        public static APIResponseInfo RefreshOAuth2AccessToken(IAlfaContext aCntx, GAIDBConnection dbCon)
        {
            APIResponseInfo responseInfo = new APIResponseInfo();
            Authentication authInfo = dbCon.XMLConnection.Auth;
            if (authInfo.Type != AlfaSecuritySchemeType.OAuth2)
                return responseInfo;
            RestApiManager restApiClient = new RestApiManager(aCntx, dbCon.XMLConnection.ActiveProxyInfo);
            if (authInfo.Type == AlfaSecuritySchemeType.OAuth2)
            {
                // Only the authorization-code flow validates first. Password-grant and
                // client-credentials refresh directly, and any other flow returns the empty
                // response info.
                switch (authInfo.Flow)
                {
                    case OAuth2Flow.AuthorizationCode:
                        responseInfo = ValidateOAuth2RefreshTokenRequest(authInfo);
                        if (responseInfo.HasError)
                        {
                            return responseInfo;
                        }
                        responseInfo = restApiClient.RefreshOAuth2Token(aCntx, authInfo);
                        break;
                    case OAuth2Flow.PasswordGrant:
                        responseInfo = restApiClient.RefreshOAuth2Token(aCntx, authInfo);
                        break;
                    case OAuth2Flow.ClientCredentials:
                        responseInfo = restApiClient.RefreshOAuth2Token(aCntx, authInfo);
                        break;
                    default:
                        break;
                }
            }
            return responseInfo;
        }

        /// <summary>
        /// Checks whther token expired
        /// </summary>
        /// <param name="authInfo"></param>
        /// <returns></returns>
        public static bool IsOAuthTokenExpired(Authentication authInfo)
        {
            // ExpiresIn below 1 means no known lifetime, so the token never counts as expired,
            // while a LastUpdate never set counts as expired. Example: a token updated at 10:00:00
            // with ExpiresIn 3600 is expired from just after 11:00:00 local time.
            if (authInfo.ExpiresIn < 1)
                return false;
            if (authInfo.LastUpdate == default)
                return true;
            if (authInfo.LastUpdate.AddSeconds(authInfo.ExpiresIn) < DateTime.Now)
                return true;
            return false;
        }
        /// <summary>
        /// Updates token
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="dbCon"></param>
        public static void UpdateToken(IAlfaContext aCntx, GAIDBConnection dbCon)
        {
            Authentication authInfo = dbCon.XMLConnection.Auth;
            // Reloads the token fields from the connection instance into the Authentication object
            // and copies them onto dbCon. It runs after UpdateOAuthToken so both objects hold the
            // newly stored token.
            authInfo.AccessToken = aCntx.GetStrValue(dbCon.Reference, "OAuth2Token");
            authInfo.RefreshToken = aCntx.GetStrValue(dbCon.Reference, "OAuth2RefreshToken");
            authInfo.ExpiresIn = aCntx.GetIntValue(dbCon.Reference, "Expires_In");
            authInfo.LastUpdate = aCntx.GetDateTimeValue(dbCon.Reference, "LastTokenUpdate");
            dbCon.OAuth2Token = authInfo.AccessToken;
            dbCon.OAuth2RefreshToken = authInfo.RefreshToken;
            dbCon.Expires_In = authInfo.ExpiresIn;
            dbCon.LastTokenUpdate = authInfo.LastUpdate;
        }
        /// <summary>
        /// Updates OAuth access token
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="dbConRef"></param>
        /// <param name="token"></param>
        /// <param name="commit"></param>
        public static void UpdateOAuthToken(IAlfaContext aCntx, AlfaReference dbConRef, OAuth2Token token, bool commit = false)
        {
            // With commit set, the writes are enclosed between UpdateInMemoryTransaction(true) and
            // UpdateInMemoryTransaction(false).
            if (commit)
            {
                CommonUtils.UpdateInMemoryTransaction(aCntx, true);
            }
            // A connection instance that is still new is read with GetInstance; an existing one is
            // opened with GetInstanceForUpdate.
            var inst = aCntx.IsInstanceNew(dbConRef) ? aCntx.GetInstance(dbConRef) : aCntx.GetInstanceForUpdate(dbConRef);
            inst.PutValue("OAuth2RefreshToken", token.RefreshToken);
            inst.PutValue("OAuth2Token", token.AccessToken);
            // Expires_In is written only when the response gave a positive lifetime, so a token
            // without one keeps the previous value.
            if (token.ExpiresIn > 0)
                inst.PutValue("Expires_In", token.ExpiresIn);
            // LastTokenUpdate is the local time of storage, which IsOAuthTokenExpired adds
            // ExpiresIn to.
            inst.PutValue("LastTokenUpdate", DateTime.Now);
            if (commit)
            {
                CommonUtils.UpdateInMemoryTransaction(aCntx, false);
            }
        }

        /// <summary>
        /// Refreshes OAuth2
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="dbCon"></param>
        public static void RefreshOAuth(IAlfaContext aCntx, GAIDBConnection dbCon)
        {
            // On failure the error is logged and the stored token is left unchanged. On success
            // the new token is written, reloaded into the connection objects, and a refresh note
            // is logged.
            APIResponseInfo responseInfo = RefreshOAuth2AccessToken(aCntx, dbCon);
            if (responseInfo.HasError)
            {
                string msg = responseInfo.GetFirstErrorMessage();
                msg = CommonUtils.GetCurrentMethodName()+msg.GetExceptionMessage(AlfaExtensions.GAI);
                FileHelper.WriteLogs(msg, aCntx.LogWriter, AlfaLogEntryType.ERROR);
                return;
            }
            UpdateOAuthToken(aCntx, dbCon.Reference, responseInfo.OAuth2Token, true);
            UpdateToken(aCntx, dbCon);
            FileHelper.WriteLogs(ExtensionsTr.Tr(APIIntegrationErrorMsg.TokenRefresh), aCntx.LogWriter, AlfaLogEntryType.INFO);
        }

        /// <summary>
        /// Gets authentication parameter
        /// </summary>
        /// <param name="authInfo"></param>
        /// <returns></returns>
        public static RestParameter GetAuthParams(Authentication authInfo)
        {
            RestParameter authParam = null;
            // Http uses basic credentials, both API key spellings send the key/value pair, and the
            // three OAuth2 flows send the stored access token as bearer; any other type or flow
            // yields null.
            switch (authInfo.Type)
            {
                case AlfaSecuritySchemeType.Http:
                    authParam = RestApiClient.GetBasicAuthParam(authInfo.UserName, authInfo.Password);
                    break;
                case AlfaSecuritySchemeType.ApiKey:
                case AlfaSecuritySchemeType.APIKey:
                    authParam = RestApiClient.GetAPIKeyAuthParam(authInfo.APIKey.Key, authInfo.APIKey.Value);
                    break;
                case AlfaSecuritySchemeType.OAuth2:
                    switch (authInfo.Flow)
                    {
                        case OAuth2Flow.AuthorizationCode:
                            authParam = RestApiClient.GetBearerAuthParam(authInfo.AccessToken);
                            break;
                        case OAuth2Flow.PasswordGrant:
                            authParam = RestApiClient.GetBearerAuthParam(authInfo.AccessToken);
                            break;
                        case OAuth2Flow.ClientCredentials:
                            authParam = RestApiClient.GetBearerAuthParam(authInfo.AccessToken);
                            break;
                    }
                    break;
                default:
                    break;
            }
            return authParam;
        }
        /// <summary>
        /// Fills resource request params
        /// </summary>
        /// <param name="authInfo"></param>
        public static void FillResourceRequestParams(Authentication authInfo)
        {
            // Parameters marked TokenRequest take their value from the token response parameter
            // whose Name equals their Path, so such a response parameter must exist.
            foreach (var param in authInfo.ResourceRequest.RequestParameters.Parameter)
            {
                if (param.From == ReadFrom.TokenRequest)
                {
                    var paramFromTokenResponse = authInfo.TokenRequest.ResponseParameters.Parameter
                        .FirstOrDefault(p => p.Name.Equals(param.Path));
                    param.Value = paramFromTokenResponse.Value;
                }
            }
        }

        /// <summary>
        /// Gets custom parameter
        /// </summary>
        /// <param name="authInfo"></param>
        /// <returns></returns>
        public static List<RestParameter> GetCustomParams(Authentication authInfo)
        {
            // Every branch builds the same list: one HTTP header per resource request parameter,
            // with its name and value. The list is empty when no request parameters are
            // configured.
            var restParams = new List<RestParameter>();
            if (authInfo.ResourceRequest?.RequestParameters == null)
                return restParams;
            if (authInfo.Type == AlfaSecuritySchemeType.OAuth)
            {
                if(authInfo.Flow == OAuth2Flow.Custom)
                {
                    foreach (var param in authInfo.ResourceRequest.RequestParameters.Parameter)
                    {
                        var restParam = new RestParameter();
                        restParam.Name = param.Name;
                        restParam.Type = RestParameterType.HttpHeader;
                        restParam.Value = param.Value;
                        restParams.Add(restParam);
                    }
                }
                else
                {
                    foreach (var param in authInfo.ResourceRequest.RequestParameters.Parameter)
                    {
                        var restParam = new RestParameter();
                        restParam.Name = param.Name;
                        restParam.Type = RestParameterType.HttpHeader;
                        restParam.Value = param.Value;
                        restParams.Add(restParam);
                    }
                }
            }
            else
            {
                foreach (var param in authInfo.ResourceRequest.RequestParameters.Parameter)
                {
                    var restParam = new RestParameter();
                    restParam.Name = param.Name;
                    restParam.Type = RestParameterType.HttpHeader;
                    restParam.Value = param.Value;
                    restParams.Add(restParam);
                }
            }
            return restParams;
        }


        /// <summary>
        /// Returns true only for an OAuth2 connection whose token had expired and for which a
        /// refresh was attempted. The refresh itself may have failed, which RefreshOAuth only logs.
        /// </summary>
        public static bool CheckAuth(GAICntx gaiCntx, Authentication authInfo)
        {
            if (authInfo.Type != AlfaSecuritySchemeType.OAuth2)
            {
                return false;
            }

            if (IsOAuthTokenExpired(authInfo))
            {
                FileHelper.WriteLogs(ExtensionsTr.Tr(APIIntegrationErrorMsg.TokenExpired), gaiCntx.Cntx.LogWriter, AlfaLogEntryType.INFO);
                FileHelper.WriteLogs(ExtensionsTr.Tr(APIIntegrationErrorMsg.TokenRefreshRequest), gaiCntx.Cntx.LogWriter, AlfaLogEntryType.INFO);
                RefreshOAuth(gaiCntx.Cntx, gaiCntx.ActiveDBConn);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets operation
        /// </summary>
        /// <param name="docOAS"></param>
        /// <param name="resourceName"></param>
        /// <param name="operation"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static List<OperationInfo> GetOperationInfo(OpenApiDocument docOAS, string resourceName, OpenApiOperation operation, RestMethod method)
        {
            // Wraps one operation, with its resource name and method, into a single-element list.
            var operationInfoList = new List<OperationInfo>();
            var operationInfo = new OperationInfo();
            operationInfo.Operation = operation;
            operationInfo.Reource = resourceName;
            operationInfo.Method = method;
            operationInfoList.Add(operationInfo);
            return operationInfoList;
        }

        /// <summary>
        /// Synchronization API export
        /// </summary>
        /// <param name="gaiCntx"></param>
        /// <param name="ds"></param>
        public static int SynExport(GAICntx gaiCntx, DataSet ds)
        {
            // Returns the number of report instances opened for update. A null response dataset is
            // logged at debug level and counts zero.
            var count = 0;
            if (ds == null)
            {
                FileHelper.WriteToLogHelper(ExtensionsTr.Tr(APIIntegrationErrorMsg.NoResponse).GetExceptionMessage(AlfaExtensions.GAI), LogSubjects.Data, LogHelperType.Debug);
                return count;
            }
            GAIResource exResource = gaiCntx.ActiveResource;
            // Every row of the mapped report is a candidate instance, identified by its reference;
            // rows without a reference are skipped.
            var dsReport = gaiCntx.Cntx.GetReportValueDataSet(exResource.ReportMappingInputData.Report, 60000);
            try
            {
                // The in-memory transaction is opened before the loop and closed in finally, so it
                // ends even if an update throws.
                CommonUtils.UpdateInMemoryTransaction(gaiCntx.Cntx, true);

                foreach (var row in dsReport.Rows)
                {
                    var objRef = row.Reference;
                    if (!AlfaReference.IsNullOrEmpty(objRef))
                    {
                        // The response mapping is matched by class id first, then by class name
                        // ignoring case.
                        var resMapping = exResource.ResponseMappings.FirstOrDefault(s => s.AlfaClassId == objRef.ClassId);
                        if (resMapping == null)
                        {
                            var alfaClass = gaiCntx.Cntx.FindClassById(objRef.ClassId);
                            resMapping = exResource.ResponseMappings.FirstOrDefault(s => string.Equals(s.AlfaClassName, alfaClass.Name, StringComparison.OrdinalIgnoreCase));
                        }
                        var instUpdate = gaiCntx.Cntx.GetInstanceForUpdate(objRef);
                        if (instUpdate == null)
                        {
                            FileHelper.WriteToADIFAndLogHelper(string.Format(ExtensionsTr.Tr(APIIntegrationErrorMsg.InvalidReference), objRef).GetExceptionMessage(AlfaExtensions.GAI), gaiCntx.Cntx.LogWriter, AlfaLogEntryType.ERROR, LogSubjects.Data, LogHelperType.Error);
                        }
                        else
                        {
                            // The count goes up for every instance opened for update, whether or
                            // not a response row matches it.
                            count++;
                            foreach (DataTable table in ds.Tables)
                            {
                                // Only response tables with a BriritorID column take part, and the
                                // row whose BriritorID equals the reference text feeds the
                                // instance. That column and the mapped parameter columns are read
                                // with Field<string>, so they must hold strings or DBNull, which
                                // reads as null.
                                if (table.Columns.Contains("BriritorID"))
                                {
                                    // find the row in the datatable which has the AID as the objref
                                    var responseRow = table.AsEnumerable().FirstOrDefault(r => r.Field<string>("BriritorID") == objRef.ToString() );
                                    // fill the alfa class properties fron the responserow based on the mapping to this instance which we are going to write
                                    if (responseRow != null)
                                    {
                                        foreach (var paramMapping in resMapping.ParameterMapping)
                                        {
                                            if (!string.IsNullOrWhiteSpace(paramMapping.ClassPropertyName))
                                            {
                                                // Mappings with a blank class property name are
                                                // skipped.
                                                instUpdate.PutValue(paramMapping.ClassPropertyName, responseRow.Field<string>(paramMapping.ParameterName));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                CommonUtils.UpdateInMemoryTransaction(gaiCntx.Cntx, false);
            }
            return count;//return with the number of instances processed
        }

        /// <summary>
        /// Checks whether page type is a payload pagination
        /// </summary>
        /// <param name="strPageType"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool IsPayloadPagination(string strPageType,out PageType result)
        {
            // result stays None unless the text parses to PayloadOffset or Link. Enum.TryParse is
            // case-sensitive here, and numeric text also parses to an enum value.
            result = PageType.None;
            PageType parsedResult;
            if (!string.IsNullOrWhiteSpace(strPageType) && Enum.TryParse(strPageType, out parsedResult))
            {
                if (parsedResult == PageType.PayloadOffset || parsedResult == PageType.Link )
                {
                    result = parsedResult;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets success response Content-Type
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static string GetSuccessResponseContentType(OpenApiOperation operation)
        {
            string successResponseCode = null;
            string content = null;
            // No responses means no content type.
            if (operation.Responses == null || operation.Responses.Count == 0)
                return null;
            // The lowest numeric 2xx key wins, e.g. with 201 and 204 defined, 201 is used; range
            // keys such as 2XX are not matched.
            for (int i = 200; i < 300; i++)
            {
                if (operation.Responses.Keys.Contains(i.ToString()))
                {
                    successResponseCode = i.ToString();
                    break;
                }
            }
            if (successResponseCode != null)
            {
                // A success response without content counts as ApplicationJson. Otherwise
                // ApplicationJson is preferred, then the first media type containing json, then
                // the first media type listed.
                if (operation.Responses[successResponseCode].Content.Count == 0)
                {
                    return RestContentTypes.ApplicationJson;
                }
                if (operation.Responses[successResponseCode].Content.Keys.Contains(RestContentTypes.ApplicationJson))
                {
                    return RestContentTypes.ApplicationJson;
                }
                 content = operation.Responses[successResponseCode].Content.Keys.FirstOrDefault(k => k.Contains("json"));
                if (!string.IsNullOrWhiteSpace(content))
                {
                    return content;
                }
                return operation.Responses[successResponseCode].Content.Keys.First();
            }
            return null;
        }

        /// <summary>
        /// Gets success response schema
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static OpenApiSchema GetSuccessResponseSchema(OpenApiOperation operation)
        {
            string successResponseCode = null;
            OpenApiSchema result = null;
            if (operation.Responses == null || operation.Responses.Count == 0)
                return null;
            for (int i = 200; i < 300; i++)
            {
                if (operation.Responses.Keys.Contains(i.ToString()))
                {
                    successResponseCode = i.ToString();
                    break;
                }
            }
            if (successResponseCode != null)
            {
                // Null is returned when there is no success code, when the success response has no
                // content, or when it lacks an exact ApplicationJson media type; other json
                // variants are not considered.
                if (operation.Responses[successResponseCode].Content.Count == 0)
                {
                    return result;
                }
                if (operation.Responses[successResponseCode].Content.Keys.Contains(RestContentTypes.ApplicationJson))
                {
                    result = operation.Responses[successResponseCode].Content[RestContentTypes.ApplicationJson].Schema;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets request body Content-Type
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static string GetRequestContentType(OpenApiOperation operation)
        {
            // Null when there is no request body or it has no media types; otherwise
            // ApplicationJson, then a type containing json, then the first type.
            string content = null;
            if (operation.RequestBody == null || operation.RequestBody.Content.Count == 0)
                return null;
            if (operation.RequestBody.Content.Keys.Contains(RestContentTypes.ApplicationJson))
            {
                return RestContentTypes.ApplicationJson;
            }
            content = operation.RequestBody.Content.Keys.FirstOrDefault(k => k.Contains("json"));
            if (!string.IsNullOrWhiteSpace(content))
            {
                return content;
            }
            return operation.RequestBody.Content.Keys.FirstOrDefault();
        }
        #endregion
        #region Private Functions
        /// <summary>
        /// Filles Class properties recursively
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="dsSimple"></param>
        /// <param name="dsReference"></param>
        private static void FillClassProperty(AlfaDataSetRowArray rows, AlfaDataSet dsSimple, AlfaDataSet dsReference)
        {
            // Walks the export tree top-down, giving each row its JSONPath and its ClassProperty
            // cell. A child's path is built from its parent's Path, so each parent must be filled
            // before its children, which the top-down order ensures.
            if (rows == null)
                return;
            foreach (AlfaDataSetRow row in rows)
            {
                var strPath = "$";
                var shemaParameterType = row.GetString(ExportMappingDataSetColumn.ParameterType.Index);
                var strShemaParameterName = row.GetString(ExportMappingDataSetColumn.ParameterName.Index);
                // The Root row adds nothing to the path. A name containing a dot is written in
                // bracket form so the dot is not read as a separator.
                if (strShemaParameterName.Equals("Root"))
                    strShemaParameterName = null;
                else if (strShemaParameterName.Contains('.'))// need to handle for "."
                    strShemaParameterName = "." + "['" + strShemaParameterName + "']";
                else
                    strShemaParameterName = "." + strShemaParameterName;
                switch (shemaParameterType)
                {
                    // An object root gives $, and an object child appends .name. Array rows also
                    // append [*]: parent $ with child items gives $.items[*], and a leaf id below
                    // it gives $.items[*].id.
                    case OpenAPISchemaType.Object:
                        row.CreateCellInfo(ExportMappingDataSetColumn.ClassProperty.Index, true);
                        if (row.Parent == null)
                            strPath = strPath + strShemaParameterName;
                        else
                            strPath = row.Parent.GetString(ExportMappingDataSetColumn.Path.Index) + strShemaParameterName;
                        break;
                    case OpenAPISchemaType.Array:
                        if (row.Parent == null)
                            strPath = strPath + strShemaParameterName + "[*]";
                        else
                            strPath = row.Parent.GetString(ExportMappingDataSetColumn.Path.Index) + strShemaParameterName + "[*]";
                        break;
                    default:
                        // Leaf rows (neither object nor array) get an editable choice of the
                        // class's primitive properties.
                        row.CreateCellInfo(ExportMappingDataSetColumn.ClassProperty.Index, dsSimple).ReadOnly = false;
                        if (row.Parent == null)
                            strPath = strPath + strShemaParameterName;
                        else
                            strPath = row.Parent.GetString(ExportMappingDataSetColumn.Path.Index) + strShemaParameterName;
                        break;
                }
                row.Values[ExportMappingDataSetColumn.Path.Index].Set(strPath);
                if (row.Rows != null && row.Rows.Count > 0)
                {
                    FillClassProperty(row.Rows, dsSimple, dsReference);
                }
            }
        }
        /// <summary>
        /// Report-mapping counterpart of FillClassProperty: sets the JSONPath text, the
        /// report-column choices on leaf rows and the report choices on array rows, and copies each
        /// row's PrimaryReport down to its children.
        /// </summary>
        private static void FillReportColumns(AlfaDataSetRowArray rows,
             AlfaDataSet dsRange, AlfaDataSet dsReports, ref int depth)
        {
            if (rows == null)
                return;
            depth++;
            foreach (AlfaDataSetRow row in rows)
            {
                var strPath = "$";
                var shemaParameterType = row.GetString(ExportReportMappingDataSetColumn.ParameterType.Index);
                var strShemaParameterName = row.GetString(ExportReportMappingDataSetColumn.ParameterName.Index);
                // Root contributes no name and dotted names are bracket-quoted; the separating dot
                // is added in the cases below.
                if (strShemaParameterName.Equals("Root"))
                    strShemaParameterName = null;
                else if (strShemaParameterName.Contains('.'))// need to handle for "."
                    strShemaParameterName = "['" + strShemaParameterName + "']";


                switch (shemaParameterType)
                {
                    case OpenAPISchemaType.Object:
                        if (row.Parent == null)
                            strPath = strPath + "." + strShemaParameterName;
                        else
                            strPath = row.Parent.GetString(ExportReportMappingDataSetColumn.Path.Index) + "." + strShemaParameterName;
                        break;
                    case OpenAPISchemaType.Array:
                        if (row.Parent == null)
                            strPath = strPath + "." + strShemaParameterName + "[*]";
                        else
                            strPath = row.Parent.GetString(ExportReportMappingDataSetColumn.Path.Index) + "." + strShemaParameterName + "[*]";
                        // Array rows get a read-only PrimaryReportColumn choice and the list of
                        // reports for SecondaryReport; ReFillReportColumns changes these once a
                        // secondary report is chosen.
                        row.CreateCellInfo((int)ExportReportMappingDataSetColumn.PrimaryReportColumn.Index, dsRange).ReadOnly = true;
                        row.CreateCellInfo(ExportReportMappingDataSetColumn.SecondaryReport.Index, dsReports).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;

                        break;
                    default:
                        row.CreateCellInfo(ExportReportMappingDataSetColumn.ParameterReportColumn.Index, dsRange).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
                        if (row.Parent == null)
                            strPath = strPath + "." + strShemaParameterName;
                        else
                            strPath = row.Parent.GetString(ExportReportMappingDataSetColumn.Path.Index) + "." + strShemaParameterName;
                        break;
                }
                // Path is written only while it is blank, so paths set earlier, such as the
                // indexed ones below, survive the recursive call.
                if (string.IsNullOrWhiteSpace(row.GetString(ExportReportMappingDataSetColumn.Path.Index)))
                {
                    row.Values[ExportReportMappingDataSetColumn.Path.Index].Set(strPath);
                }

                if (row.Rows != null && row.Rows.Count > 0)
                {

                    var primaryReportRefStr = row.GetString(ExportReportMappingDataSetColumn.PrimaryReport.Index);
                    foreach (var rrow in row.Rows)
                    {
                        rrow.Values[ExportReportMappingDataSetColumn.PrimaryReport.Index].Set(primaryReportRefStr);
                    }
                    // When column 9 holds a value, grandchildren get indexed paths, with the last
                    // [*] of this row's path replaced by the child's position. Example: a path
                    // ending in items[*] becomes items[1].id for a grandchild id under the second
                    // child.
                    if (!string.IsNullOrWhiteSpace(row.GetString(9)))//If it has secondary report mapped
                    {
                        int index = 0;
                        if (row.Rows != null)
                        {
                            foreach (var arow in row.Rows)  // So that array elements in different index will have different alias names in report
                            {
                                if (arow.Rows != null)
                                {
                                    foreach (var arrrow in arow.Rows)
                                    {
                                        strShemaParameterName = arrrow.GetString(ExportReportMappingDataSetColumn.ParameterName.Index);
                                        strPath = row.GetString(ExportReportMappingDataSetColumn.Path.Index);
                                        // Assigning .[0]., .[1]. to each element in different index
                                        strPath = strPath.ReplaceLastOccurrence("[*]", $"[{index}]");
                                        strPath = strPath + "." + strShemaParameterName;
                                        arrrow.Values[ExportReportMappingDataSetColumn.Path.Index].Set(strPath);
                                    }
                                }
                                index++;
                            }
                        }
                    }
                    FillReportColumns(row.Rows, dsRange, dsReports, ref depth);
                }
            }
        }

        /// <summary>
        /// Gets first level parameters of the schema
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        private static Dictionary<string, OpenApiSchema> GetFirstLevelParameters(OpenApiSchema schema)
        {
            // Collects the properties of every AllOf sub-schema, then the schema's own. A property
            // name appearing twice makes Dictionary.Add throw.
            Dictionary<string, OpenApiSchema> parameters = new Dictionary<string, OpenApiSchema>();
            if (schema.AllOf != null)
            {
                foreach (var s in schema.AllOf)
                {
                    foreach (var key in s.Properties.Keys)
                    {
                        parameters.Add(key, s.Properties[key]);
                    }
                }
            }

            foreach (var key in schema.Properties.Keys)
            {
                parameters.Add(key, schema.Properties[key]);
            }
            return parameters;
        }

        /// <summary>
        /// Split to each of 100 records dataset.
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        private static List<AlfaDataSet> SplitDataSet(AlfaDataSet ds)
        {
            // Cuts the filter rows into consecutive chunks of at most 100 rows, keeping the
            // columns through CreateEmptyCopy. Example: 250 rows give chunks of 100, 100 and 50.
            // An empty dataset still yields one empty chunk, because the do-while body runs once.
            var lsdsFilter = new List<AlfaDataSet>();
            int StartIndex = 0;
            int MaxCount = 100;
            do
            {
                // The chunk size drops to the remainder only for the last chunk: at StartIndex 200
                // of 250, 200 + 100 > 250, so the size becomes 50.
                MaxCount = StartIndex + MaxCount > ds.Count ? ds.Count - StartIndex : 100;
                var splitDataset = ds.CreateEmptyCopy(true);
                splitDataset.Rows.AddRange(ds.Rows.GetRange(StartIndex, MaxCount));
                lsdsFilter.Add(splitDataset);
                StartIndex = StartIndex + 100;
            } while (StartIndex < ds.Count);
            return lsdsFilter;
        }
        #endregion
    }
}
