/*
 * Pulls data from Azure DevOps through RestApiManager and writes the results back into the model.
 * ImportData turns JSON execution info into a context and adds any user report arguments. It
 * attaches the connection's auth parameter, refreshing an expired OAuth2 token first, and runs the
 * REST import. RunImport saves a response to a numbered file, zips the temp directory and starts
 * an asynchronous import scheme. SyncProjects builds one input set per export-report row, fetches
 * projects through ImportData and passes the DataSet to SynExport. SynExport writes mapped
 * response columns onto each row's object inside an in-memory transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using System.Net.Http;
using System.Web;

using Newtonsoft.Json;
using Microsoft.OpenApi;
using Microsoft.OpenApi.Extensions;
using Briritor.Extensions.APIIntegration;
using RestParameter = Briritor.Extensions.APIIntegration.RestParameter;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    public class ADOManager
    {
        


        /// <summary>
        /// strExecInfo must be JSON for ADOExecutionInfo. anImport is optional and only supplies
        /// report arguments. Returns null when no active database connection is resolved, otherwise
        /// the RestApiManager result.
        /// </summary>
        public static APIResponseInfo ImportData(IAlfaContext Cntx, string strExecInfo, ADIF_Import anImport = null)
        {
            
            ADOExecutionInfo execInfo = JsonUtils.DeserializeObject<ADOExecutionInfo>(strExecInfo);

            ADOCntx adoCntx = Utility.GetADOCntx(Cntx,execInfo);

            if (anImport != null)
            {
                // User args become report arguments once, and that one collection is assigned to
                // every resource with complex input. Resources with only simple input are left as
                // they are.
                if (anImport.Arguments?.UserArgs != null && anImport.Arguments.UserArgs.Count > 0)
                {
                    NameValueCollection nv =
                        anImport.BaseScheme.GetReportArgs(anImport.Arguments.UserArgs);

                    foreach (var res in execInfo.APIExecInfo.ResourceList)
                    {
                        if(res.ComplexInputData != null)
                        {
                            res.ComplexInputData.ReportArgs = nv;
                        }
                        
                    }
                }
            }

            string msg = string.Empty;
            // A missing connection is only logged as an error, naming the requested
            // DatabaseConnection, and the caller receives null instead of an exception.
            if (adoCntx.ActiveDBConn == null)
            {
                msg = string.Format(ADOErrorMsg.NoActiveDBCon, execInfo.DatabaseConnection);

                msg = CommonUtils.GetCurrentMethodName() + msg.GetExceptionMessage(AlfaExtensions.ADO);

                FileHelper.WriteToLogHelper(msg, LogSubjects.Xml, LogHelperType.Error);

                return null;
            }

            var dbAuth = adoCntx.ActiveDBConn.XMLConnection.Auth;

            bool isOAuth = false;


            // The OAS file and the response-processing XML come from the XML connection bound to
            // the active database connection. Its InstanceURL is the base address for requests.
            APIFileInfo file = new APIFileInfo();
            file.FileType = APIFileType.AlfaTextTemplate;
            file.OASFileName = adoCntx.ActiveDBConn.XMLConnection.FileOAS;
            file.RPFileName = adoCntx.ActiveDBConn.XMLConnection.FileResponseProcessXML;

            RestApiManager ado = new RestApiManager(adoCntx.aCntx, file, adoCntx.ActiveDBConn.XMLConnection.InstanceURL);

            // Applies the resource selection in the execution info to the manager before any
            // parameters are added.
            ado.BuildResourceFilter(execInfo.APIExecInfo);

            #region Authentication

            // With no Auth configured on the XML connection, the request is sent without an auth
            // parameter.
            if (dbAuth != null)
            {
                // Only OAuth2 gets the expiry check and the refresh after the call. Other scheme
                // types just get their auth parameter.
                if (dbAuth.Type == AlfaSecuritySchemeType.OAuth2)
                {
                    isOAuth = true;

                    // OAuth2 specific
                    if(Utility.IsOAuthTokenExpired(dbAuth))
                    {
                        // Two warnings are logged before the refresh, one for the expiry and one
                        // for the refresh request.
                        msg = ADOErrorMsg.TokenExpired.Tr().GetExceptionMessage(AlfaExtensions.ADO);

                        FileHelper.WriteToLogHelper(msg, LogSubjects.Xml, LogHelperType.Warning);

                        msg = ADOErrorMsg.TokenRefreshRequest.Tr().GetExceptionMessage(AlfaExtensions.ADO);

                        FileHelper.WriteToLogHelper(msg, LogSubjects.Xml, LogHelperType.Warning);

                        Utility.RefreshOAuth(adoCntx.aCntx, adoCntx.ActiveDBConn);
                    }
                }

                // Built after any refresh above, so the request carries the current token.
                RestParameter param = Utility.GetAuthParams(dbAuth);

                ado.CustomValues.ParameterList.Add(param);
            }

            #endregion

            // Sends the requests for the filtered resources with the parameters assembled above.
            APIResponseInfo exportOAS = ado.ImportData();

            // This refresh does not retry the call. The response containing the OAuth error is
            // still returned, and only later calls use the new token.
            if (isOAuth && exportOAS.CheckOAuthError() != null)
            {
                Utility.RefreshOAuth(adoCntx.aCntx, adoCntx.ActiveDBConn);
            }

            return exportOAS;
        }

        public static void RunImport(ADOCntx adoCntx, APIResponseInfo responseInfo, ADIF_Export export, ADIF_ImportScheme importScheme)
        {

            // Import is skipped, with an info log, when ProcessImport is off, there is no
            // response, or the response has no tables.
            if (!adoCntx.ProcessImport || responseInfo == null || responseInfo.Data.Tables.Count == 0)
            {
                FileHelper.WriteLogs("No response to process", adoCntx.aCntx.LogWriter, AlfaLogEntryType.INFO, null);
                return;
            }

            // The response is saved under the next file number, and that number is written back so
            // later saves continue the sequence; for example, FileCount 2 saves file 3 and leaves
            // FileCount at 3.
            var fcount = responseInfo.FileCount + 1;

            OpenAPIUtility.SaveFile(responseInfo, adoCntx.ImportFileName, fcount);

            responseInfo.FileCount = fcount;

            RunImport(adoCntx, export.TempDir, importScheme);
        }

        /// <summary>
        /// Expects the scheme's first item to be an ADIF_XmlImportSet. tempDir is joined to
        /// ImportFile by plain concatenation, so it must end with a separator; for example,
        /// "C:\tmp\" and "data.xml" give "C:\tmp\data.zip".
        /// </summary>
        static void RunImport(ADOCntx adoCntx, string tempDir, ADIF_ImportScheme importScheme)
        {
            ADIF_XmlImportSet importSet = (ADIF_XmlImportSet)importScheme.Items[0];

            // Create a zip of imported file, because an import works only on a zip file
            string zipName = tempDir + importSet.ImportFile;
            zipName = Path.ChangeExtension(zipName, ".zip");
            ZipUtils.ZipDirectory(tempDir, zipName);
          
            // A button is built in code the way an asynchronous import button with a required file
            // would be. It is passed to the scheme manager together with fresh arguments.
            ADIF_SchemeManager manager = new ADIF_SchemeManager(adoCntx.aCntx.ModelSource);
            ADIF_Button btn = new ADIF_Button();
            btn.Scheme = importScheme.Name;
            btn.FileRequired = true;
            btn.Type = "Import";
            btn.Synchron = false;
            btn.File = zipName;

            // Each run gets a new Guid. Verbose and WithoutCommit are copied from the new button's
            // defaults, and Synchron is false.
            ADIF_Arguments args = new ADIF_Arguments
            {
                Guid = AlfaGuid.New(),
                Scheme = btn.Scheme,
                Verbose = btn.Verbose,
                WithoutCommit = btn.WithoutCommit,
                Synchron = btn.Synchron
            };

            manager.RunImport(btn, args);
        }

        /// <summary>
        /// Requires an active connection and an ExportResourceName that matches an entry in
        /// ExecInfo's export resource list. Returns the count produced by SynExport.
        /// </summary>
        public static int SyncProjects(ADOCntx adoCntx)
        {
            ADOExecutionInfo execInfo = new ADOExecutionInfo();
            {
                execInfo.DatabaseConnection = adoCntx.ActiveDBConn.Name;
                execInfo.DBConReference = adoCntx.ActiveDBConn.Reference;
            }

            execInfo.APIExecInfo = new APIExecInfo();
            execInfo.APIExecInfo.ResourceList = new List<APIResource>();

            // A single non-paged, simple-input resource named Project. Each report row below adds
            // one input set to it.
            APIResource importResource = new APIResource() { Name = "Project", Paging = false, APIInputType = APIInputType.Simple };
            execInfo.APIExecInfo.ResourceList.Add(importResource);

            var simpleInptus = new List<Simple>();
            importResource.SimpleInputData = simpleInptus;

            // The export resource names the report whose rows list the objects to sync, and maps
            // its BriritorID and name columns.
            var exportResource = adoCntx.ExecInfo.APIExecInfo.ExportResourceList.FirstOrDefault(r => r.Name.Equals(adoCntx.ExportResourceName));

            AlfaDataSet ds = adoCntx.aCntx.GetReportValueDataSet(exportResource.ReportMappingInputData.Report);

            ParameterMapping orgIdParam = exportResource.ReportMappingInputData.ParameterMapping.FirstOrDefault(p => p.ParameterName.Equals("BriritorID"));
            ContentMapping nameParam = exportResource.ReportMappingInputData.ContentMapping.FirstOrDefault(p => p.ParameterName.Equals("name"));
            // Column positions are resolved once, before the loop over rows.
            var orgIdIdx = ds.GetColIndex(orgIdParam.ReportColumn);
            var nameIdx = ds.GetColIndex(nameParam.ReportColumn);

            // Waits one second per report row before any request; for example, 5 rows wait 5
            // seconds.
            System.Threading.Thread.Sleep(1000 * ds.Rows.Count);

            foreach (var row in ds.Rows)
            {
                AlfaReference orgRef = row.GetReference(orgIdIdx);
                string name = row.GetString(nameIdx);


                // The project id sent is the name from the report row, while BriritorID carries the
                // object reference so results can be matched back.
                SimpleInput orgIdPara = new SimpleInput() { ParameterName = "projectId", ParameterValue = name };
                SimpleInput orgParam = new SimpleInput() { ParameterName = "BriritorID", ParameterValue = orgRef.ToString() };

                List<SimpleInput> inputs = new List<SimpleInput>() { orgParam, orgIdPara };
                Simple si = new Simple() { Inputs = inputs };
                simpleInptus.Add(si);
            }

            // Import Projects from Azure DevOps

            string adoFetchStr = JsonUtils.SerializeObject(execInfo, false, false);

            var adoProjects = ADOManager.ImportData(adoCntx.aCntx, adoFetchStr);

            ADOCntx adoCntx1 = Utility.GetADOCntx(adoCntx.aCntx, execInfo);
            adoCntx1.ExportResourceName = adoCntx.ExportResourceName;
            adoCntx1.ImportResourceName = importResource.Name;

            adoCntx1.ExecInfo.APIExecInfo.ExportResourceList = adoCntx.ExecInfo.APIExecInfo.ExportResourceList;
            // The response DataSet goes straight to SynExport, which reads the same export report
            // again to find the objects.
            return SynExport(adoCntx, adoProjects.Data);

        }

        /// <summary>
        /// Writes response columns onto the objects listed in the export report, matching rows by
        /// the BriritorID column.
        /// </summary>
        public static int SynExport(ADOCntx adoCntx, DataSet ds)
        {
            int SyncedCount = 0;

            // A null DataSet is logged as a warning and 0 is returned.
            if(ds == null)
            {
                FileHelper.WriteToLogHelper(ADOErrorMsg.NoResponse.Tr().GetExceptionMessage(AlfaExtensions.ADO), 
                    LogSubjects.Xml, LogHelperType.Warning);
                return SyncedCount;
            }

            // The rows of the export report, not the response rows, drive the loop. Each report
            // row's BriritorID reference selects the object to update.
            var exportResource = adoCntx.ExecInfo.APIExecInfo.ExportResourceList.FirstOrDefault(r => r.Name.Equals(adoCntx.ExportResourceName));

            ParameterMapping orgIdParam = exportResource.ReportMappingInputData.ParameterMapping.FirstOrDefault(p => p.ParameterName.Equals("BriritorID"));
            AlfaDataSet ds1 =  adoCntx.aCntx.GetReportValueDataSet(exportResource.ReportMappingInputData.Report);
            var orgIdIdx = ds1.GetColIndex(orgIdParam.ReportColumn);

            try
            {
                // The in-memory transaction is switched on for all updates. The finally block
                // switches it off even if an update throws.
                CommonUtils.UpdateInMemoryTransaction(adoCntx.aCntx, true);
                foreach (var row in ds1.Rows)
                {
                    AlfaReference objRef = row.GetReference(orgIdIdx);

                    // The response mapping is chosen by the object's class, so objects of
                    // different classes in one report can receive different columns.
                    ResponseMapping mapping = exportResource.ResponseMappings.FirstOrDefault(s => s.AlfaClassId == objRef.ClassId);

                    var instance = adoCntx.aCntx.GetInstanceForUpdate(objRef);

                    // Counted for every report row, whether or not a matching response row exists,
                    // so the result is the number of rows visited.
                    SyncedCount++;

                    foreach (DataTable tbl in ds.Tables)
                    {
                        // Only tables with a BriritorID column can be matched to objects. Other
                        // tables are skipped.
                        if (tbl.Columns.Contains("BriritorID"))
                        {
                            // Takes the first response row whose BriritorID equals the object's
                            // reference string; later duplicates are ignored.
                            var tblRow = tbl.AsEnumerable().FirstOrDefault(r => r.Field<string>("BriritorID") == objRef.ToString());

                            // Row exists
                            if (tblRow != null)
                            {
                                // Each entry copies response column ParameterName into property
                                // ClassPropertyName, and entries with a blank property name are
                                // skipped; for example, ParameterName "name" with
                                // ClassPropertyName "Title" writes the row's name into Title.
                                foreach (var pam in mapping.ParameterMapping)
                                {
                                    if (!string.IsNullOrWhiteSpace(pam.ClassPropertyName))
                                    {
                                        // Values are read as strings. When several tables match,
                                        // later tables overwrite earlier values for the same
                                        // property.
                                        instance.PutValue(pam.ClassPropertyName, tblRow.Field<string>(pam.ParameterName));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                CommonUtils.UpdateInMemoryTransaction(adoCntx.aCntx, false);
            }

            return SyncedCount;
        }
    }
}
