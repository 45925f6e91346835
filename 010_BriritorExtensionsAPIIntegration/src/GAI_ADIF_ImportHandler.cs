/*
 * Runs an ADIF import by calling the configured REST APIs for each resource and saving each
 * response to a file. It follows the export setup, then derives _apiCntx and requires an OAS
 * definition on the context. For each resource it applies user arguments as report or user
 * parameter mappings, resets the context, makes the calls with one OAuth retry, checks errors and
 * saves the response. Any failure is logged and ends the whole import.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;



namespace Briritor.Extensions.APIIntegration
{
    [AlfaClass("ADIF_ImportHandler")]
    public class GAI_ADIF_ImportHandler : AlfaExecutable
    {
        /// <summary>
        /// Built from _gaiCntx before the resource loop. ReadUserArgs reads its RPXml resources, so
        /// it must be set before that helper runs.
        /// </summary>
        private APICntx _apiCntx;
        private GAICntx _gaiCntx;
        private GAIExecInfo _exeInfo;

        [AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
        public void OnImportData(ADIF_Import anImport, ADIF_XmlImportSet anImportEntry, string aDir)
        {
            var error = APIIntegrationErrorMsg.ImportStarted.GetExceptionMessage(AlfaExtensions.GAI);
            error.WriteToADIFAndLogHelper(anImport.LogWriter, AlfaLogEntryType.NONE, LogSubjects.ADIF, LogHelperType.Info);

            Cntx.ModelSource.ResourceBundleManager.ReadFromDatabase();

            // Deal with Execution Instructions
            _exeInfo = OpenAPIUtility.DeserializeExecIns(Cntx, anImport.BaseScheme.ExecutionInstructions);
            if (_exeInfo.DBConReference == null || _exeInfo.DBConReference.IsEmpty)
            {
                error = String.Format(APIIntegrationErrorMsg.NoActiveDBCon, _exeInfo.DatabaseConnection);
                error = CommonUtils.GetCurrentMethodName() + error.GetExceptionMessage(AlfaExtensions.GAI);
                error.WriteToADIFAndLogHelper(anImport.LogWriter, AlfaLogEntryType.ERROR, LogSubjects.ADIF, LogHelperType.Error);
                return;
            }

            _gaiCntx = OpenAPIUtility.GetGAICntx(Cntx, _gaiCntx, _exeInfo, _exeInfo?.DBConReference);
            _gaiCntx.EventBaseObject = string.IsNullOrWhiteSpace(anImport.Arguments.EventBaseObject) ? _gaiCntx.EventBaseObject :
                                       new AlfaReference(anImport.Arguments.EventBaseObject);


            _apiCntx = OpenAPIUtility.GetAPICntx(_gaiCntx);

            // A null AlfaOAS stops the import with the NoResourceBundle message, which names the
            // configured connection.
            if (_gaiCntx.AlfaOAS == null)
            {
                error = String.Format(APIIntegrationErrorMsg.NoResourceBundle, _exeInfo.DatabaseConnection);
                error = CommonUtils.GetCurrentMethodName() + error.GetExceptionMessage(AlfaExtensions.GAI);
                error.WriteToADIFAndLogHelper(anImport.LogWriter, AlfaLogEntryType.ERROR, LogSubjects.ADIF, LogHelperType.Error);
                return;
            }

            // Counts saved responses: 0 for the first resource, 1 for the second, and so on. The
            // count is passed to SaveFile with the same file name each time.
            int fileCount = 0;

            foreach (GAIResource gaiResource in _exeInfo.APIExecInfo.GAIResourceList)
            {
                // User arguments are applied to the resource before the context is reset and
                // pointed at it.
                ReadUserArgs(anImport, gaiResource);

                _gaiCntx.ReSet();
                _gaiCntx.ActiveResource = gaiResource;

                if (_gaiCntx.ActiveDBConn == null)
                {
                    error = String.Format(APIIntegrationErrorMsg.NoActiveDBCon, _exeInfo.DatabaseConnection);
                    error = CommonUtils.GetCurrentMethodName() + error.GetExceptionMessage(AlfaExtensions.GAI);
                    error.WriteToADIFAndLogHelper(anImport.LogWriter, AlfaLogEntryType.ERROR, LogSubjects.ADIF, LogHelperType.Error);
                    return;
                }


                RestApiManager apiManager = new RestApiManager(_gaiCntx);
                APIResponseInfo response = apiManager.MakeAPICalls(_gaiCntx);

                // An OAuth error gets one extra call, and the second response replaces the first.
                if (response != null && response.HasOAuthError)
                {
                    response = apiManager.MakeAPICalls(_gaiCntx);
                }

                GAIError error1 = RestApiUtilityManager.CheckError(response);

                // As in export, the GAIError is checked before the response's own HasError, and
                // either one ends the import.
                if (error1 != null && error1.HasError)
                {
                    string message = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(APIIntegrationErrorMsg.HttpErrorDetails), error1.HttpError?.Message);
                    message.GetExceptionMessage(AlfaExtensions.GAI).WriteToADIFAndLogHelper(anImport.LogWriter, AlfaLogEntryType.ERROR, LogSubjects.ADIF, LogHelperType.Error);
                    return;
                }

                if (response != null && response.HasError)
                {
                    string message = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(APIIntegrationErrorMsg.HttpErrorDetails), response.ErrorMessage);
                    message.GetExceptionMessage(AlfaExtensions.GAI).WriteToADIFAndLogHelper(anImport.LogWriter, AlfaLogEntryType.ERROR, LogSubjects.ADIF, LogHelperType.Error);
                    return;
                }

                error = APIIntegrationErrorMsg.ImportCompleted.GetExceptionMessage(AlfaExtensions.GAI);
                error.WriteToADIFAndLogHelper(anImport.LogWriter, AlfaLogEntryType.NONE, LogSubjects.ADIF, LogHelperType.Info);

                // Plain concatenation with no separator inserted; for example, aDir "in/" and
                // ImportFile "data.xml" give "in/data.xml".
                string fileName = aDir + anImportEntry.ImportFile;

                OpenAPIUtility.SaveFile(response, fileName, fileCount);
                fileCount++;
            }
        }

        /// <summary>
        /// Transfers the import's user arguments onto one resource, but only when the scheme's
        /// entry for that resource has ReadParameters set. Once user arguments are given, an RPXml
        /// resource matching the name case-insensitively, with at least one import entry, must
        /// exist for the chained lookup to succeed.
        /// </summary>
        private void ReadUserArgs(ADIF_Import anImport, GAIResource resource)
        {
            if (anImport.Arguments?.UserArgs == null)
            {
                return;
            }

            if (anImport.Arguments.UserArgs.Count == 0)
            {
                return;
            }

            var importEntory = _apiCntx.RPXml.Resources.Resource.FirstOrDefault(r => r.Name.Equals(resource.Name, StringComparison.OrdinalIgnoreCase)).ImportEntry.First().Name;

            // The entry is looked up in the scheme's first item, taken as an XML import set. An
            // unknown name leaves the resource untouched.
            var entry = (anImport.BaseScheme.Items[0] as ADIF_XmlImportSet).Entries.FindByName(importEntory);
            if (entry == null)
            {
                return;
            }

            if (!entry.ReadParameters)
            {
                return;
            }

            NameValueCollection reportArgs = anImport.BaseScheme.GetReportArgs(anImport.Arguments.UserArgs);
            // Resources with at least one report parameter mapping get the derived report
            // arguments. All other resources get user parameter mappings instead.
            if (resource.ReportMappingInputData != null && resource.ReportMappingInputData.ParameterMapping != null &&
                    resource.ReportMappingInputData.ParameterMapping.Count > 0)
            {
                resource.ReportMappingInputData.ReportArgs = reportArgs;
            }
            else
            {
                // Mappings are built only when none exist, so existing user parameter mapping data
                // stays unchanged. For example, UserArgs a=1, b=2 yield two mappings, a=1 and b=2.
                if (resource.UserParameterMappingInputData == null)
                {
                    resource.UserParameterMappingInputData = new UserInputMapping();
                    resource.UserParameterMappingInputData.ParameterMapping = new List<ParameterMapping>();
                    foreach (var arg in anImport.Arguments.UserArgs.AllKeys)
                    {
                        var input = new ParameterMapping();
                        input.ParameterName = arg;
                        // The NameValueCollection indexer joins repeated values of a key with
                        // commas; for example, a added with 1 and 2 gives 1,2.
                        input.ParameterValue = anImport.Arguments.UserArgs[arg];
                        resource.UserParameterMappingInputData.ParameterMapping.Add(input);
                    }
                }
            }
        }
    }
}
