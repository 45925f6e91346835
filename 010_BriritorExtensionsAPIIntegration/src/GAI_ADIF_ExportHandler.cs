/*
 * Runs an ADIF export by making the configured REST API calls for each resource and syncing the
 * responses into the model. It reloads resource bundles, deserializes the scheme's execution
 * instructions into _exeInfo, builds _gaiCntx from them, and copies report arguments onto export
 * resources. Each resource then gets a reset context, its API calls, logged counts and a sync
 * through its response mappings. Any failure is logged and ends the whole run, so later resources
 * are not processed.
 */
using System;
using System.Collections.Specialized;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace Briritor.Extensions.APIIntegration
{
    [AlfaClass("ADIF_ExportHandler")]
    public class GAI_ADIF_ExportHandler : AlfaExecutable
    {
        /// <summary>
        /// Shared by all resources in a run. Its previous value is passed back into GetGAICntx, so
        /// a second call on the same instance hands the earlier context in.
        /// </summary>
        private GAICntx _gaiCntx;
        private GAIExecInfo _exeInfo;

        [AlfaMethod("ADIF_ExportHandler", "OnProcess")]
        public void Export(ADIF_Export export, ADIF_ExportEntry entry)
        {
            var error = APIIntegrationErrorMsg.ExportStarted.GetExceptionMessage(AlfaExtensions.GAI);
            error.WriteToADIFAndLogHelper(export.LogWriter,  AlfaLogEntryType.NONE, LogSubjects.ADIF, LogHelperType.Info);

            // Reloads resource bundles from the database on every call, before the execution
            // instructions are deserialized.
            Cntx.ModelSource.ResourceBundleManager.ReadFromDatabase();

            // Deal with Execution Instructions
            _exeInfo = OpenAPIUtility.DeserializeExecIns(Cntx, export.BaseScheme.ExecutionInstructions);
            // A null or empty reference stops the run before any context is built, and the error
            // names the configured connection.
            if (_exeInfo.DBConReference == null || _exeInfo.DBConReference.IsEmpty)
            {
                error = String.Format(APIIntegrationErrorMsg.NoActiveDBCon, _exeInfo.DatabaseConnection);
                error = CommonUtils.GetCurrentMethodName() + error.GetExceptionMessage(AlfaExtensions.GAI);
                error.WriteToADIFAndLogHelper(export.LogWriter, AlfaLogEntryType.ERROR, LogSubjects.ADIF, LogHelperType.Error);
                return;
            }

            _gaiCntx = OpenAPIUtility.GetGAICntx(Cntx, _gaiCntx, _exeInfo, _exeInfo?.DBConReference);
            // A non-blank EventBaseObject argument replaces the context's event base object. A
            // blank or whitespace argument keeps the value GetGAICntx set.
            _gaiCntx.EventBaseObject = string.IsNullOrWhiteSpace(export.Arguments.EventBaseObject) ? _gaiCntx.EventBaseObject :
                                       new AlfaReference(export.Arguments.EventBaseObject); 


            // Report arguments are derived once and assigned to every export resource that has
            // report mapping input data. Without user arguments, those resources keep their
            // existing arguments.
            if (export.Arguments?.UserArgs != null && export.Arguments.UserArgs.Count > 0)
            {
                NameValueCollection reportArgs = export.BaseScheme.GetReportArgs(export.Arguments.UserArgs);

                foreach (APIExportResource exportResource in _exeInfo.APIExecInfo.ExportResourceList)
                {
                    if (exportResource.ReportMappingInputData != null)
                    {
                        exportResource.ReportMappingInputData.ReportArgs = reportArgs;
                    }
                }
            }


            foreach (GAIResource gaiResource in _exeInfo.APIExecInfo.GAIResourceList)
            {
                // The context is reset and then pointed at this resource. ActiveDBConn is checked
                // only after both steps, for each resource in turn.
                _gaiCntx.ReSet();
                _gaiCntx.ActiveResource = gaiResource;

                if (_gaiCntx.ActiveDBConn == null)
                {
                    error = String.Format(APIIntegrationErrorMsg.NoActiveDBCon, _exeInfo.DatabaseConnection);
                    error = CommonUtils.GetCurrentMethodName() + error.GetExceptionMessage(AlfaExtensions.GAI);
                    error.WriteToADIFAndLogHelper(export.LogWriter, AlfaLogEntryType.ERROR, LogSubjects.ADIF, LogHelperType.Error);
                    return;
                }

                RestApiManager apiManager = new RestApiManager(_gaiCntx);
                APIResponseInfo response = apiManager.MakeAPICalls(_gaiCntx);

                // A response flagged with an OAuth error gets exactly one more call with the same
                // manager and context. The second response replaces the first, whatever its
                // outcome.
                if (response != null && response.HasOAuthError)
                {
                    response = apiManager.MakeAPICalls(_gaiCntx);
                }

                // Errors are checked in two stages: first the GAIError with its HTTP error
                // message, then the response's own HasError with its ErrorMessage. Either stage
                // logs the translated HTTP error template and ends the run.
                GAIError error1 = RestApiUtilityManager.CheckError(response);

                if (error1 != null && error1.HasError)
                {
                    string message = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(APIIntegrationErrorMsg.HttpErrorDetails), error1.HttpError?.Message);
                    message.GetExceptionMessage(AlfaExtensions.GAI).WriteToADIFAndLogHelper(export.LogWriter, AlfaLogEntryType.ERROR, LogSubjects.ADIF, LogHelperType.Error);
                    return;
                }

                if (response != null && response.HasError)
                {
                    string message = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(APIIntegrationErrorMsg.HttpErrorDetails), response.ErrorMessage);
                    message.GetExceptionMessage(AlfaExtensions.GAI).WriteToADIFAndLogHelper(export.LogWriter, AlfaLogEntryType.ERROR, LogSubjects.ADIF, LogHelperType.Error);
                    return;
                }

                error = APIIntegrationErrorMsg.ExportCompleted.GetExceptionMessage(AlfaExtensions.GAI);
                error.WriteToADIFAndLogHelper(export.LogWriter, AlfaLogEntryType.NONE, LogSubjects.ADIF, LogHelperType.Info);

                // The response's post, patch and delete counts are logged as created, updated and
                // deleted objects.
                error = String.Format(APIIntegrationErrorMsg.CreatedObjects, response.PostCount);
                error = error.GetExceptionMessage(AlfaExtensions.GAI);
                error.WriteToADIFAndLogHelper(export.LogWriter, AlfaLogEntryType.NONE, LogSubjects.ADIF, LogHelperType.Info);

                error = String.Format(APIIntegrationErrorMsg.UpdatedObjects, response.PatchCount);
                error = error.GetExceptionMessage(AlfaExtensions.GAI);
                error.WriteToADIFAndLogHelper(export.LogWriter, AlfaLogEntryType.NONE, LogSubjects.ADIF, LogHelperType.Info);

                error = String.Format(APIIntegrationErrorMsg.DeletedObjects, response.DeleteCount);
                error = error.GetExceptionMessage(AlfaExtensions.GAI);
                error.WriteToADIFAndLogHelper(export.LogWriter, AlfaLogEntryType.NONE, LogSubjects.ADIF, LogHelperType.Info);

                var hasResponseMapping = gaiResource.ResponseMappings != null && gaiResource.ResponseMappings.Count > 0;

                // A resource without response mappings ends the method after logging. No sync
                // happens, and any later resources in the list are skipped.
                if (!hasResponseMapping)
                {
                    error = APIIntegrationErrorMsg.NoResponseMap.GetExceptionMessage(AlfaExtensions.GAI);
                    error.WriteToADIFAndLogHelper(export.LogWriter, AlfaLogEntryType.NONE, LogSubjects.ADIF, LogHelperType.Info);
                    return;
                }

                // Syncs the response data while the context is set to this resource, then logs the
                // returned count as processed objects.
                var rows = RestApiUtilityManager.SynExport(_gaiCntx, response?.Data);

                error = String.Format(APIIntegrationErrorMsg.ProcessedObjects, rows);
                error = error.GetExceptionMessage(AlfaExtensions.GAI);
                error.WriteToADIFAndLogHelper(export.LogWriter, AlfaLogEntryType.NONE, LogSubjects.ADIF, LogHelperType.Info);

                error = APIIntegrationErrorMsg.SyncCompleted.GetExceptionMessage(AlfaExtensions.GAI);
                error.WriteToADIFAndLogHelper(export.LogWriter,  AlfaLogEntryType.INFO, LogSubjects.ADIF, LogHelperType.Info);
            }
        }
    }
}
