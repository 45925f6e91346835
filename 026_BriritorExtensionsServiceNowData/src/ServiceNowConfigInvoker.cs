/*
 * Runs a ServiceNow import for the host's import framework. It loads the extension config from the
 * context and aborts if loading reported errors. It then picks the import entry being run and
 * checks that every column the entry uses still appears in a freshly generated scheme for the same
 * table. For that check, CheckStructureUpdates calls CreateSelectedSchemas; for Report fetches it
 * reads the columns by parsing the generated scheme text through GetColumnFromSchema. Only when
 * the check passes does ImportServiceNowData record a last-run time and pass it to the fetcher.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    [AlfaCore.AlfaClass("ADIF_ImportHandler")]
    public class ServiceNowConfigInvoker : AlfaCore.AlfaExecutable
    {
        [AlfaCore.AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
        public void ImportServiceNowData(AlfaCore.ADIF_Import anImport, object anImportEntry, string aDir)
        {
            List<string> fetchErrorMessage = new List<string>();
            // The error list is filled through the out parameter; it is passed on below to turn
            // any problems into a single message.
            ServiceNowExtensionConfig ServiceNowConfig = BriritorServiceNowCommon.GetConfigFromContext(Cntx, "ServiceNowImportConfig", out fetchErrorMessage, true);

            // A non-blank message from this call aborts the import before any fetcher is built or
            // data is read.
            string strErrormsg = BriritorServiceNowCommon.ShowExceptionUponError(fetchErrorMessage, anImport.LogWriter);
            if (!string.IsNullOrWhiteSpace(strErrormsg))
            {
                throw new AlfaDataGetterException(strErrormsg);
            }

            // Read data from servicenow
            ServiceNowImportDetailsFetch oServiceNowData = new ServiceNowImportDetailsFetch(ServiceNowConfig, anImport.LogWriter, aDir);

            // Find the entry current is being executed
            ADIF_ImportEntry CurrentEntry = null;
            ADIF_ImportScheme ImportScheme = null;
            if (anImportEntry is ADIF_ImportSet)
            {
                ADIF_ImportSet oImpSet = (ADIF_ImportSet)anImportEntry;

                ImportScheme = oImpSet.Scheme;
                // You couldn't have two different fetch based on a Import Set. As the first fetch will take care of retrieving all setup'ed columns. So taking only the first fetch instruction.
                CurrentEntry = oImpSet.Entries[0];
            }
            else if (anImportEntry is ADIF_ImportEntry)
            {
                CurrentEntry = (ADIF_ImportEntry)anImportEntry;
                // The `as` cast leaves ImportScheme null when the entry's scheme is not an
                // ADIF_ImportScheme.
                ImportScheme = CurrentEntry.Scheme as ADIF_ImportScheme;
            }

            // When the argument is neither a set nor an entry, the method returns quietly: no
            // structure check, no run-time update and no fetch.
            if (CurrentEntry == null)
            {
                return;
            }

            // A true result means at least one attribute column no longer exists. It is written to
            // the import log and the log helper, then thrown, so no data is fetched.
            if (CheckStructureUpdates(CurrentEntry, ImportScheme))
            {
                string strStructureUpdateErrorMsg = string.Format(ExtensionsTr.Translate("The structure of the ServiceNow report does not match the design time assumptions. The integration scheme {0} cannot be executed. Please review and adjust the ADIF scheme.", true), CurrentEntry.Name);
                FileHelper.WriteLogs(strStructureUpdateErrorMsg, anImport.LogWriter, AlfaLogEntryType.ERROR, null);
                FileHelper.WriteToLogHelper(strStructureUpdateErrorMsg, LogSubjects.REST, LogHelperType.Info);
                throw new AlfaDataGetterException(strStructureUpdateErrorMsg);
            }

            // The scheme's last technical update time goes into UpdateLastRunTime together with
            // the config key, scheme name, model source and user arguments. The string it returns
            // becomes the start time for the fetch.
            DateTime dtDataRefreshTime = CurrentEntry.Scheme.TechInfo.TechLastUpdate;
            string strUpdateStartTime = CommonUtils.UpdateLastRunTime("ServiceNowImportConfig", CurrentEntry.Scheme?.Name, dtDataRefreshTime, Cntx.ModelSource, anImport.Arguments.GetUserArgsAsString(false));

            oServiceNowData.ExecuteServiceNowDataGetter(CurrentEntry, ImportScheme, strUpdateStartTime);
        }

        /// <summary>
        /// To Create a Briritor Schemas based on the user Selection from the Search GUI.
        /// </summary>
        /// <param name="oAlfaArrayTableNames">Selected Table Name and it's Label</param>
        /// <param name="oCntx">Briritor context from which the request is being made.</param>
        /// <returns>A list of Briritor schema files as content</returns>
        public List<ServiceNowSchemeInfo> CreateSelectedSchemas(AlfaStrArray oAlfaArrayTableNames, IAlfaContext oCntx)
        {
            List<string> fetchErrorMessage;
            // Same config loading and error check as the import path, but problems are reported
            // against the context instead of an import log writer.
            ServiceNowExtensionConfig ServiceNowConfig = BriritorServiceNowCommon.GetConfigFromContext(oCntx, "ServiceNowImportConfig", out fetchErrorMessage, true);

            string strErrormsg = BriritorServiceNowCommon.ShowExceptionUponError(fetchErrorMessage, oCntx);
            if (!string.IsNullOrWhiteSpace(strErrormsg))
            {
                throw new AlfaDataGetterException(strErrormsg);
            }

            // Read data from servicenow
            ServiceNowImportDetailsFetch oServiceNowData = new ServiceNowImportDetailsFetch(ServiceNowConfig);
            // The fetcher here is built from the config alone, without a log writer or directory,
            // because it only generates schemes.
            return oServiceNowData.CreateSchemas(oAlfaArrayTableNames);
        }

        /// <summary>
        /// Returns true only when an attribute column is confirmed missing. Missing instructions, a
        /// failed scheme generation, no reference columns, or any exception all give false, so the
        /// import goes ahead unchecked.
        /// </summary>
        private bool CheckStructureUpdates(ADIF_ImportEntry oCurrentEntry, ADIF_ImportScheme oImportScheme)
        {
            try
            {
                if (oCurrentEntry == null)
                {
                    return false;
                }

                string ExecutionInst = oCurrentEntry.ExecutionInstructions;
                if (string.IsNullOrWhiteSpace(ExecutionInst))
                {
                    return false;
                }

                EntryExecutionInstruction oExtExec = BriritorServiceNowCommon.DeSerializeExecutionInstruction(ExecutionInst);
                if (oExtExec == null || string.IsNullOrWhiteSpace(oExtExec.DataConnectionEntryName))
                {
                    return false;
                }

                // Rebuilds the table selection string the schema generator expects; an entry name
                // "incident" with connection "Prod" gives "incident (Prod)".
                string selctedTableInfo = string.Format("{0} ({1})", oExtExec.DataConnectionEntryName, oExtExec.DataConnectionName);
                AlfaStrArray oAlfaArrayTableNames = new AlfaStrArray();
                oAlfaArrayTableNames.Add(selctedTableInfo);

                // Only one table name was passed, so only the first generated scheme is relevant.
                var newSchems = CreateSelectedSchemas(oAlfaArrayTableNames, Cntx).FirstOrDefault();

                if (newSchems == null || !newSchems.Success)
                {
                    return false;
                }

                // For fetch type Report get existing Ediy scheme columns
                List<string> reportCols = oExtExec.oFetchType == ServiceNowFetchType.Report ? GetColumnFromSchema(oImportScheme, newSchems.SchemeContent) : new List<string>();
                // if newSchems.ColDetails.Count == 0 do not have a chance to achive a proper structure response to validate with existing one.
                if (!reportCols.Any() && !newSchems.ColDetails.Any())
                {
                    // Both reference sources are empty here, so the generated scheme and the empty
                    // column list are dumped at debug level before giving up on the check.
                    FileHelper.WriteToLogHelper("Structure check Logs: ", LogSubjects.REST, LogHelperType.Debug);
                    FileHelper.WriteToLogHelper(newSchems, LogSubjects.REST, LogHelperType.Debug, false);
                    FileHelper.WriteToLogHelper(reportCols, LogSubjects.REST, LogHelperType.Debug, false);
                    FileHelper.WriteToLogHelper("Do not have proper structure reponse to validate the same on run time.", LogSubjects.REST, LogHelperType.Debug);
                    return false;
                }

                // Stops at the first attribute whose column cannot be matched.
                for (int iCnt = 0; iCnt < oCurrentEntry.Attributes.Count; iCnt++)
                {
                    string sColName = oCurrentEntry.Attributes[iCnt].Column;

                    if (oExtExec.oFetchType != ServiceNowFetchType.Report)
                    {
                        // check with with each col attr_IV and attr_DV exisit or not.
                        string sColNameWithIV = sColName + "_IV";
                        string sColNameWithDV = sColName + "_DV";

                        // Non-report matching ignores case and also accepts the _IV or _DV
                        // suffixed form; attribute "priority" is satisfied by "PRIORITY",
                        // "priority_IV" or "priority_DV".
                        if (newSchems.ColDetails.Find(itm => string.Equals(sColName, itm.ColName, StringComparison.OrdinalIgnoreCase)
                                                           || string.Equals(sColNameWithIV, itm.ColName, StringComparison.OrdinalIgnoreCase)
                                                           || string.Equals(sColNameWithDV, itm.ColName, StringComparison.OrdinalIgnoreCase)) == null)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // check with with each col attr exisit or not.
                        if (!reportCols.Contains(sColName))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and control falls through to return
                // false.
                LogHelper.WriteError(LogSubjects.REST, ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Wraps the generated scheme text in a stream presented as a CSV file. The import scheme
        /// builds an entry from it using its temp-table hash, and the entry's attribute columns are
        /// collected in order. The stream is disposed once the entry has been read.
        /// </summary>
        private List<string> GetColumnFromSchema(ADIF_ImportScheme oImportScheme, string SchemeContent)
        {
            List<string> lstColumns = new List<string>();
            Hashtable htTempTables = oImportScheme.GetTempTablesHash();
            using (Stream oStreamFile = FileHelper.GetStreamFromString(SchemeContent))
            {
                AlfaFileStream oFileStream = new AlfaFileStream("Name.csv", oStreamFile);
                ADIF_ImportEntry Entry = oImportScheme.CreateEntryFromFile(oFileStream, htTempTables);
                foreach (ADIF_Attribute attr in Entry.Attributes)
                {
                    lstColumns.Add(attr.Column);
                }
            }

            return lstColumns;
        }
    }
}
