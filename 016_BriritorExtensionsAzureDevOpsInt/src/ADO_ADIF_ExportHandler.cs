/*
 * Runs an export for each resource listed in the scheme's execution instructions. Export
 * deserializes the instructions into an ADOExecutionInfo and builds one ADOCntx, which it resets
 * and reuses for every resource. For each resource it creates a RestApiManager from the active
 * connection's OAS file, response-process file and instance URL. It then hands off to
 * ReportMappingExport or ClassMappingExport, which turn dataset rows into JSON request bodies,
 * rename columns to API parameter names and send the requests. Export checks the combined
 * response, logs the counts and passes the result to ADOManager to sync. OAuth2 tokens are
 * refreshed before sending when expired, and again after sending when the response reports an
 * OAuth error.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using Microsoft.OpenApi.Models;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.APIIntegration;
using RestParameter = Briritor.Extensions.APIIntegration.RestParameter;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    [AlfaClass("ADIF_ExportHandler")]
    public class ADO_ADIF_ExportHandler : AlfaExecutable
    {
        /// <summary>
        /// The host calls this for the OnProcess event of ADIF_ExportHandler.
        /// export.BaseScheme.ExecutionInstructions must hold JSON for an ADOExecutionInfo, which
        /// supplies the resource list and the database connection name.
        /// </summary>
        [AlfaMethod("ADIF_ExportHandler", "OnProcess")]
        public void Export(ADIF_Export export, ADIF_ExportEntry entry)
        {
            var message = ADOErrorMsg.ExportStarted.GetExceptionMessage(AlfaExtensions.ADO);
            FileHelper.WriteToADIFAndLogHelper(message, this.Cntx.LogWriter, AlfaLogEntryType.INFO);

            ADOExecutionInfo adoExecInfo = JsonUtils.DeserializeObject<ADOExecutionInfo>(export.BaseScheme.ExecutionInstructions, false);
            ADOCntx adoCntx = Utility.GetADOCntx(Cntx, adoExecInfo);

            //Check if any input args are passed
            if (export.Arguments?.UserArgs != null && export.Arguments.UserArgs.Count > 0)
            {
                // User arguments become report arguments once, and the same collection goes to
                // every resource that has report mapping data. ReportMappingExport reads them from
                // there when it runs the main and preloaded reports. Resources with only class
                // mapping get nothing.
                NameValueCollection args = export.BaseScheme.GetReportArgs(export.Arguments.UserArgs);
                foreach (APIExportResource currentResource in adoExecInfo.APIExecInfo.ExportResourceList)
                {
                    if (currentResource.ReportMappingInputData != null)
                    {
                        currentResource.ReportMappingInputData.ReportArgs = args;
                    }
                }
            }

            foreach (APIExportResource exportResource in adoExecInfo.APIExecInfo.ExportResourceList)
            {
                // One context serves all resources, so it is reset at the start of each pass,
                // before this resource's name is stored on it.
                adoCntx.ReSet();

                adoCntx.ExportResourceName = exportResource.Name;

                // Without an active connection the method returns, so this resource and every
                // later one in the list are skipped.
                if (adoCntx.ActiveDBConn == null)
                {
                    message = String.Format(ADOErrorMsg.NoActiveDBCon, adoExecInfo.DatabaseConnection);
                    message = CommonUtils.GetCurrentMethodName() + message.GetExceptionMessage(AlfaExtensions.ADO);
                    FileHelper.WriteToADIFAndLogHelper(message, this.Cntx.LogWriter, AlfaLogEntryType.ERROR);
                    return;
                }

                // The manager builds requests from the OAS file and handles responses with the
                // response-process file of the active connection, using its instance URL as the
                // base.
                APIFileInfo info = new APIFileInfo();
                info.FileType = APIFileType.AlfaTextTemplate;
                info.OASFileName = adoCntx.ActiveDBConn.XMLConnection.FileOAS;
                info.RPFileName = adoCntx.ActiveDBConn.XMLConnection.FileResponseProcessXML;


                RestApiManager manager = new RestApiManager(this.Cntx, info, adoCntx.ActiveDBConn.XMLConnection.InstanceURL);

                // Report mapping takes precedence when both are set; if neither is set,
                // responseInfo stays null when it reaches CheckError.
                APIResponseInfo responseInfo = null;
                if (exportResource.ReportMappingInputData != null)
                {
                    responseInfo = ReportMappingExport(adoCntx, manager, exportResource);
                }
                else if (exportResource.ClassMappingInputData != null)
                {
                    responseInfo = ClassMappingExport(adoCntx, manager);
                }

                ADOError reportError = Utility.CheckError(responseInfo);

                // An HTTP error logs its message and returns from Export, so no later resource is
                // exported.
                if (reportError != null && reportError.HasError)
                {
                    FileHelper.WriteToADIFAndLogHelper(
                        string.Format(ExtensionsTr.Tr(ADOErrorMsg.HttpErrorDetails), reportError.HttpError?.Message).GetExceptionMessage(AlfaExtensions.ADO), this.Cntx.LogWriter, AlfaLogEntryType.ERROR);
                    return;
                }

                message = ADOErrorMsg.ExportCompleted.GetExceptionMessage(AlfaExtensions.ADO);
                FileHelper.WriteToADIFAndLogHelper(message, this.Cntx.LogWriter, AlfaLogEntryType.INFO);

                // This return also leaves Export entirely, so a resource without response mappings
                // ends the run after its counts would have been logged.
                if (exportResource.ResponseMappings == null || exportResource.ResponseMappings.Count == 0)
                {
                    message = ADOErrorMsg.NoResponseMap.GetExceptionMessage(AlfaExtensions.ADO);
                    FileHelper.WriteToADIFAndLogHelper(message, this.Cntx.LogWriter, AlfaLogEntryType.INFO);
                    return;
                }

                message = String.Format(ADOErrorMsg.CreatedObjects, responseInfo.PostCount);
                message = message.GetExceptionMessage(AlfaExtensions.ADO);
                FileHelper.WriteToADIFAndLogHelper(message, this.Cntx.LogWriter, AlfaLogEntryType.INFO);


                message = String.Format(ADOErrorMsg.UpdatedObjects, responseInfo.PatchCount);
                message = message.GetExceptionMessage(AlfaExtensions.ADO);
                FileHelper.WriteToADIFAndLogHelper(message, this.Cntx.LogWriter, AlfaLogEntryType.INFO);

                message = ADOErrorMsg.SyncStarted.GetExceptionMessage(AlfaExtensions.ADO);
                FileHelper.WriteToADIFAndLogHelper(message, this.Cntx.LogWriter, AlfaLogEntryType.INFO);

                // The resource named exactly "ProjectList" (case-sensitive Equals) syncs projects
                // from the context alone. Every other resource passes the response data, which the
                // ?. turns into null when there is no response.
                int processed = 0;
                if (adoCntx.ExportResourceName.Equals("ProjectList"))
                {
                    processed = ADOManager.SyncProjects(adoCntx);
                }
                else
                {
                    processed = ADOManager.SynExport(adoCntx, responseInfo?.Data);
                }

                message = String.Format(ADOErrorMsg.ProcessedObjects, processed);
                message = message.GetExceptionMessage(AlfaExtensions.ADO);
                FileHelper.WriteToADIFAndLogHelper(message, this.Cntx.LogWriter, AlfaLogEntryType.INFO);

                message = ADOErrorMsg.SyncCompleted.GetExceptionMessage(AlfaExtensions.ADO);
                FileHelper.WriteToADIFAndLogHelper(message, this.Cntx.LogWriter, AlfaLogEntryType.INFO);
            }
        }

        /// <summary>
        /// Builds one POST body per row of a class table and sends them as a single resource
        /// filter. It always works on the first resource of the execution list. The body template
        /// comes from the POST operation's request schema, either inline or looked up in the OAS
        /// component schemas by reference id.
        /// </summary>
        private APIResponseInfo ClassMappingExport(ADOCntx adoCntx, RestApiManager manager)
        {
            Authentication security = adoCntx.ActiveDBConn.XMLConnection.Auth;
            bool isOAuth = false;

            APIExportResource exResource = adoCntx.ExecInfo.APIExecInfo.ExportResourceList.First();
            SchemaInfo schemaInfo = RestApiUtilityManager.GetRequestBodySchemaInfo(
                    RestApiUtilityManager.GetOperationByMethod(manager.OAS, exResource.Name, RestMethod.POST));

            JToken output = JSONUtils.ConstructJsonFromSchema(schemaInfo.Schema ?? manager.OAS.Components.Schemas[schemaInfo.SchemaRef.Id], false);

            // Every row of the class table is read, and a text column is added to hold each row's
            // serialized request body.
            AlfaDataSet dsFilters = this.Cntx.GetAllTableData(exResource.ClassMappingInputData.Class);
            dsFilters.AddColumn("RequestBody", AlfaValueType.Text, false);
            dsFilters.Name = exResource.ReportMappingInputData.Report.ToString();

            // The fill step reads its own copy, so cutting it down to one row below leaves the
            // iterated rows of dsFilters whole.
            AlfaDataSet dsClassData = new AlfaDataSet();
            dsClassData.CopyFrom(dsFilters);
            List<AlfaDataSet> dsFiltersList = new List<AlfaDataSet>() { dsClassData };

            List<ContentMapping> contentMappings = exResource.ClassMappingInputData.ContentMapping;
            List<ParameterMapping> paraMappings = exResource.ClassMappingInputData.ParameterMapping;

            foreach (AlfaDataSetRow row in dsFilters.Rows)
            {
                JToken outputBody = null;
                // For an array schema the template is wrapped in a one-element array; for an
                // object schema it is used directly. Any other schema type leaves outputBody null.
                if (schemaInfo.Type.Equals("array"))
                {
                    JArray temp = new JArray();
                    temp.Add(output);
                    outputBody = temp;
                }
                else if (schemaInfo.Type.Equals("object"))
                {
                    outputBody = output;
                }
                // With parameter mappings the copy is cut down to the current row.
                if (paraMappings != null && paraMappings.Count > 0)
                {
                    AlfaDataSet table = dsFiltersList.FirstOrDefault(f => f.Name == dsFilters.Name);
                    table.Rows.Clear();
                    table.Rows.Add(row);
                }
                this.FillClassData(contentMappings, outputBody, dsFiltersList);
                // AID fields and empty children are removed before the body is written as text
                // into this row's RequestBody column.
                outputBody.RemoveFields("AID");
                outputBody = outputBody.RemoveEmptyChildren();

                row.Values[dsFilters.GetColIndex("RequestBody")].Set(outputBody.ToString());
            }

            // Column names are switched from report columns to API parameter names, as
            // MapParamToReportColumn describes, before the dataset is handed to the manager.
            this.MapParamToReportColumn(dsFilters, exResource);

            // Any earlier filters on the manager are replaced by one filter that carries the whole
            // dataset for this resource.
            manager.ResourceFilters = new List<ResourceFilter>();
            ResourceFilter resourceFilter = new ResourceFilter();
            resourceFilter.Resource = exResource.Name;
            resourceFilter.ParamFilter = dsFilters;
            manager.ResourceFilters.Add(resourceFilter);

            if (security != null)
            {
                // Only OAuth2 sets isOAuth. That flag decides whether the response is checked for
                // a token error after the send.
                if (security.Type == AlfaSecuritySchemeType.OAuth2)
                {
                    isOAuth = true;
                    if (Utility.IsOAuthTokenExpired(security))
                    {
                        FileHelper.WriteLogs(ExtensionsTr.Tr(ADOErrorMsg.TokenRefreshRequest), this.Cntx.LogWriter, AlfaLogEntryType.INFO);
                        Utility.RefreshOAuth(this.Cntx, adoCntx.ActiveDBConn);
                    }
                }

                // Built after any refresh above, so the request carries the current token.
                RestParameter authParam = Utility.GetAuthParams(security);
                manager.CustomValues.ParameterList.Add(authParam);
            }
            APIResponseInfo responseInfo = manager.ExportData();
            // On an OAuth error the token is refreshed, but the request is not sent again; the
            // failed response is returned as is.
            if (isOAuth && responseInfo.CheckOAuthError() != null)
            {
                FileHelper.WriteLogs(ExtensionsTr.Tr(ADOErrorMsg.TokenExpired), this.Cntx.LogWriter, AlfaLogEntryType.INFO);
                FileHelper.WriteLogs(ExtensionsTr.Tr(ADOErrorMsg.TokenRefreshRequest), this.Cntx.LogWriter, AlfaLogEntryType.INFO);
                Utility.RefreshOAuth(this.Cntx, adoCntx.ActiveDBConn);

            }
            return responseInfo;
        }

        /// <summary>
        /// Runs the mapped report with its arguments and builds a request body for each row. Each
        /// row's HTTP method depends on whether the row already has a value for the operation's
        /// unique key. Rows are then grouped into resource filters, each filter is sent with POST
        /// or PATCH, and all responses are merged into one APIResponseInfo.
        /// </summary>
        private APIResponseInfo ReportMappingExport(ADOCntx adoCntx, RestApiManager manager, APIExportResource exResource)
        {
            Authentication security = adoCntx.ActiveDBConn.XMLConnection.Auth;
            bool isOAuth = false;

            AlfaDataSet dsFilter = Cntx.GetReportValueDataSet(exResource.ReportMappingInputData.Report, exResource.ReportMappingInputData.ReportArgs);
            dsFilter.AddColumn("RequestBody", AlfaValueType.Text, false);
            dsFilter.AddColumn("Method", AlfaValueType.Text, false);

            // The dataset is named by the report reference string, the same naming used for
            // preloaded reports. This lets the per-row step find the preloaded copy of this report
            // by name.
            dsFilter.Name = exResource.ReportMappingInputData.Report.ToString();

            List<AlfaDataSet> reportOutput = new List<AlfaDataSet>();

            List<ContentMapping> contentMappings = exResource.ReportMappingInputData.ContentMapping;
            List<ParameterMapping> paraMappings = exResource.ReportMappingInputData.ParameterMapping;

            //Get all primary and secondary reports preloaded, if we do not preload it is creating lot of report engine runs (Expensive)
            List<AlfaReference> secondaryReports = new List<AlfaReference>();
            secondaryReports.AddRange(contentMappings.Select(r => r.PrimaryReport));
            secondaryReports.AddRange(contentMappings.Select(r => r.SecondaryReport));

            // Null or empty references are dropped first. Each remaining distinct reference is run
            // once with the same report arguments and named by its string form.
            secondaryReports.RemoveAll(r => AlfaReference.IsNullOrEmpty(r));
            foreach (var secR in secondaryReports.Distinct().ToList())
            {
                AlfaDataSet secondaryReport = Cntx.GetReportValueDataSet(secR, exResource.ReportMappingInputData.ReportArgs);
                secondaryReport.Name = secR.ToString();
                reportOutput.Add(secondaryReport);
            }

            // The operation is found by resource name and OperationId. Its HTTP method and unique
            // key parameter decide how rows are split between create and update.
            KeyValuePair<OperationType, OpenApiOperation> operationInfoResult = RestApiUtilityManager.GetOperationInfoById(
              manager.OAS,
              exResource.Name,
              exResource.OperationId);
            RestMethod operationMethod = RestApiUtilityManager.ConvertRestMethod(operationInfoResult.Key);
            OpenApiOperation operation = operationInfoResult.Value;
            OpenApiParameter uniqueParam = Utility.GetUniqueKeyProperty(operation);
            int colIndex = dsFilter.GetColIndex("Method");
            // serverSysIdColIndex stays -1 when the operation has no unique key parameter, when no
            // parameter mapping names it, or when that mapping's report column is blank. In each
            // of those cases every row is sent as POST.
            int serverSysIdColIndex = -1;
            if (uniqueParam != null)
            {
                ParameterMapping pm = paraMappings?.FirstOrDefault(p => p.ParameterName.Equals(uniqueParam.Name));
                if (pm != null && !string.IsNullOrWhiteSpace(pm.ReportColumn))
                {
                    serverSysIdColIndex = dsFilter.GetColIndex(pm.ReportColumn);
                }
            }
            // Each operation for the resource gets its template body, schema and schema type built
            // here, once. Rows then clone the template instead of rebuilding it from the schema.
            var opInfoList = Utility.GetOperationInfo(manager.OAS, exResource.Name, operation, operationMethod);
            foreach (OperationInfo opInfo in opInfoList)
            {
                SchemaInfo schemaInfo = RestApiUtilityManager.GetRequestBodySchemaInfo(opInfo.Operation);
                OpenApiSchema temp = schemaInfo.Schema ?? manager.OAS.Components.Schemas[schemaInfo.SchemaRef.Id];
                JToken body = JSONUtils.ConstructJsonFromSchema(temp, false);
                opInfo.Body = body;
                opInfo.Schema = temp;
                opInfo.SchemaType = schemaInfo.Type;
            }
            // Data Refiner/Transmogrify 
            foreach (AlfaDataSetRow row in dsFilter.Rows)
            {
                JToken outputBody = null;
                OperationInfo opInfo = null;
                // Example: the unique key maps to report column Id. A row with Id blank is marked
                // POST and uses the POST operation; a row with Id "42" is marked PATCH and uses
                // the PATCH operation. The method is also written into the row's Method column.
                if (serverSysIdColIndex < 0 || string.IsNullOrWhiteSpace(row.GetString(serverSysIdColIndex)))
                {
                    row.Values[colIndex].Set(RestMethod.POST);
                    opInfo = opInfoList.FirstOrDefault(p => p.Method == RestMethod.POST);
                }
                else
                {
                    row.Values[colIndex].Set(RestMethod.PATCH);
                    opInfo = opInfoList.FirstOrDefault(p => p.Method == RestMethod.PATCH);
                }
                // Both array and object schemas deep-clone the template, so each row starts from
                // an untouched body. Any other schema type leaves outputBody null.
                if (opInfo.SchemaType.Equals("array"))
                {
                    outputBody = opInfo.Body.DeepClone();
                }
                else if (opInfo.SchemaType.Equals("object"))
                {
                    outputBody = opInfo.Body.DeepClone();
                }
                // The preloaded copy of the main report is cut down to the current row. Mapping
                // reads from reportOutput then see only this row's values.
                if (paraMappings != null && paraMappings.Count > 0)
                {
                    AlfaDataSet table = reportOutput.FirstOrDefault(f => f.Name == dsFilter.Name);
                    table.Rows.Clear();
                    table.Rows.Add(row);
                }
                // FillReportData receives the body by ref, so it may replace the token itself. The
                // reassigned body is what gets cleaned and stored.
                Utility.FillReportData(row.Reference, exResource, ref outputBody, reportOutput, opInfo.Schema);
                outputBody.RemoveFields("AID");
                outputBody = outputBody.RemoveEmptyChildren();

                row.Values[dsFilter.GetColIndex("RequestBody")].Set(outputBody.ToString());
            }

            // After renaming, BuildResourceFilters groups the rows into filters. Each filter
            // carries the RestMethod that picks the call in the send loop below.
            this.MapParamToReportColumn(dsFilter, exResource);

            List<ResourceFilter> filters = Utility.BuildResourceFilters(dsFilter, exResource);

            //already processing
            dsFilter.Rows.Clear();
            reportOutput.Clear();
            opInfoList.Clear();

            if (security != null)
            {
                if (security.Type == AlfaSecuritySchemeType.OAuth2)
                {
                    isOAuth = true;
                    if (Utility.IsOAuthTokenExpired(security))
                    {
                        FileHelper.WriteLogs(ExtensionsTr.Tr(ADOErrorMsg.TokenExpired), this.Cntx.LogWriter, AlfaLogEntryType.INFO);
                        FileHelper.WriteLogs(ExtensionsTr.Tr(ADOErrorMsg.TokenRefreshRequest), this.Cntx.LogWriter, AlfaLogEntryType.INFO);
                        Utility.RefreshOAuth(this.Cntx, adoCntx.ActiveDBConn);
                    }
                }

                // Built after any refresh above, so the request carries the current token.
                RestParameter authParam = Utility.GetAuthParams(security);
                manager.CustomValues.ParameterList.Add(authParam);
            }
            // The first non-null response becomes the accumulator. Each later response adds its
            // POST and PATCH counts and appends its Responses entries.
            APIResponseInfo responseInfo = null;
            int fileNumber = -1;
            foreach (ResourceFilter rf in filters)
            {
                APIResponseInfo tempresponseInfo = null;
                if (rf.RestMethod == RestMethod.POST)
                {
                    tempresponseInfo = manager.PostDataV1(rf);
                }
                else if (rf.RestMethod == RestMethod.PATCH)
                {
                    tempresponseInfo = manager.PatchDataV1(rf);
                }
                if (responseInfo == null)
                {
                    responseInfo = tempresponseInfo;
                }
                else
                {
                    //Entire data is in Data in case of POST
                    responseInfo.PostCount += tempresponseInfo.PostCount;
                    //Entire data is in Data in case of PATCH
                    responseInfo.PatchCount += tempresponseInfo.PatchCount;
                    responseInfo.Responses.AddRange(tempresponseInfo.Responses);
                }
                if (tempresponseInfo != null)
                {
                    // Tables are merged by name. Rows of a table whose name already exists are
                    // appended by value; a table with a new name is copied in whole.
                    if (tempresponseInfo != responseInfo)
                    {
                        foreach (DataTable item in tempresponseInfo.Data.Tables)
                        {
                            bool flag = false;
                            foreach (DataTable temp in responseInfo.Data.Tables)
                            {
                                if (temp.TableName.Equals(item.TableName))
                                {
                                    foreach (DataRow row in item.Rows)
                                    {
                                        temp.Rows.Add(row.ItemArray);
                                    }
                                    flag = true;
                                    break;
                                }
                            }
                            if (!flag)
                            {
                                DataTable newTable = item.Copy();
                                responseInfo.Data.Tables.Add(newTable);
                            }
                        }
                    }
                    // With splitting on, any table reaching 100 rows after a merge saves the whole
                    // accumulated response as the next numbered file and clears it. The break
                    // allows at most one save per filter. Rows left below 100 at the end stay in
                    // the returned response.
                    if (adoCntx.ProcessImport && adoCntx.SplitData)
                    {
                        foreach (var table in responseInfo.Data.Tables)
                        {
                            if (((DataTable)table).Rows.Count >= 100)
                            {
                                fileNumber++;
                                OpenAPIUtility.SaveFile(responseInfo, adoCntx.ImportFileName, fileNumber);
                                responseInfo.Clear();
                                break;
                            }
                        }
                    }

                }
            }
            // FileCount holds the last file number used, not a count. fileNumber starts at -1, so
            // no save leaves -1, one save leaves 0 and three saves leave 2.
            responseInfo.FileCount = fileNumber;


            // Only a refresh happens here; requests that failed on the token are not sent again.
            if (isOAuth && responseInfo.CheckOAuthError() != null)
            {
                Utility.RefreshOAuth(this.Cntx, adoCntx.ActiveDBConn);
            }

            return responseInfo;
        }

        /// <summary>
        /// For each content mapping with a class property name, the value of that column in row 0
        /// of the first dataset is read as a string. It is written into every JValue matched by the
        /// mapping's ParameterPath, queried with SelectTokens. Matched objects or arrays are left
        /// unchanged, as are mappings without a property name.
        /// </summary>
        private void FillClassData(List<ContentMapping> contentMappings, JToken output, List<AlfaDataSet> dsFilters)
        {
            foreach (ContentMapping cm in contentMappings)
            {
                if (!string.IsNullOrWhiteSpace(cm.ClassPropertyName))
                {
                    AlfaDataSet temp = dsFilters.FirstOrDefault();
                    String contentValue = temp.Rows[0].GetString(temp.GetColIndex(cm.ClassPropertyName));
                    var parametersList = output.SelectTokens(cm.ParameterPath);
                    foreach (var parameters in parametersList)
                    {
                        JValue temp1 = parameters as JValue;
                        if (temp1 != null)
                        {
                            temp1.Value = contentValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames dataset columns from report column names to API parameter names, first for
        /// parameter mappings and then for content mappings. Columns that are not found are
        /// skipped. Both passes read the report mapping data, even when called from the class path.
        /// Example: a mapping with ReportColumn "Title" and ParameterName "title" renames column
        /// Title to title.
        /// </summary>
        private void MapParamToReportColumn(AlfaDataSet dsFilters, APIExportResource exResource)
        {
            foreach (ParameterMapping pm in exResource.ReportMappingInputData.ParameterMapping)
            {
                int temp = dsFilters.Columns.IndexOf(pm.ReportColumn);
                if (temp >= 0)
                {
                    dsFilters.Columns[temp] = pm.ParameterName;
                }
            }
            foreach (ContentMapping cm in exResource.ReportMappingInputData.ContentMapping)
            {
                int temp = dsFilters.Columns.IndexOf(cm.ReportColumn);
                if (temp >= 0)
                {
                    dsFilters.Columns[temp] = cm.ParameterName;
                }
            }
        }
    }
}
