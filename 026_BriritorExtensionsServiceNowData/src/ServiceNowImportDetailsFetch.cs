/*
 * Drives ServiceNow data retrieval for one import entry, and builds scheme descriptions for
 * requested entries, by walking the configured transfer mappings, their data connections and each
 * connection's entries. For every active mapping it builds one ServiceNowHttpClient, requests a
 * token, and hands that client to the table, report and database-view fetchers. It rebuilds the
 * client when a connection needs a different timeout. Entries are matched by the text "Name
 * (DataConnectionName)". When importing, that text is compared with the display name in the
 * execution instructions. When creating schemes, it is compared with the requested names. Each
 * fetcher gets its defaults and column list before any fetch call is made on it.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using System.Linq;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    /// <summary>
    /// Holds the configuration, log writer and working directory that every fetcher created here
    /// receives.
    /// </summary>
    public class ServiceNowImportDetailsFetch
    {
        private ServiceNowExtensionConfig _oServiceNowExtConfig;
        /// <summary>
        /// Stays null when the one-argument constructor is used, and is passed on as is to fetchers
        /// and FileHelper.WriteLogs.
        /// </summary>
        private ADIF_LogWriter _LogWriter;
        private string _DirPath;

        public ServiceNowImportDetailsFetch(ServiceNowExtensionConfig extCnfg, ADIF_LogWriter oLogWriter, string sDir)
        {
            _oServiceNowExtConfig = extCnfg;
            _LogWriter = oLogWriter;
            _DirPath = sDir;
        }

        /// <summary>
        /// Leaves _LogWriter null and takes the working directory from
        /// AlfaRunTimeEnv.WebRuntimePhysDir.
        /// </summary>
        public ServiceNowImportDetailsFetch(ServiceNowExtensionConfig extCnfg)
        {
            _oServiceNowExtConfig = extCnfg;
            _DirPath = AlfaRunTimeEnv.WebRuntimePhysDir;
        }

        /// <summary>
        /// Fetches data only for the configured entry whose "Name (DataConnectionName)" matches,
        /// ignoring case, the display name read from oCurrentEntry's execution instructions, and
        /// skips every other entry. Any exception is caught and logged as an error, not rethrown,
        /// so the caller gets no failure signal.
        /// </summary>
        public void ExecuteServiceNowDataGetter(ADIF_ImportEntry oCurrentEntry, ADIF_ImportScheme oImportScheme, string sLastUpdateDate)
        {
            try
            {
                // difference starts near zero. startDateTime is reset at each matched entry, so
                // each later measurement covers the span since the previous mark.
                DateTime startDateTime = DateTime.UtcNow;
                TimeSpan difference = DateTime.UtcNow.Subtract(startDateTime);

                string sCurrentEntryName = BriritorServiceNowCommon.GetDisplayNameFromExecInst(oCurrentEntry.ExecutionInstructions);
                // Records the connection of the last matched entry. If nothing matched it stays
                // empty, and the final log line then shows an empty name.
                string dataConName = string.Empty;

                _oServiceNowExtConfig?.DataTransferMappings?.lstDataTransferMapping?.ForEach((iDataTransferMappings) =>
                {
                    // Inactive mappings are skipped entirely, so no client or token request is
                    // made for them.
                    if(!iDataTransferMappings.IsActive)
                    {
                        return;
                    }
                    // One client per mapping. The token call returns a message, and a non-empty
                    // message is treated as an error further down, per matched entry, rather than
                    // here.
                    var anSnowClient = new ServiceNowHttpClient(iDataTransferMappings.ServiceAccessDetails);
                    anSnowClient.CreateHttpClient(iDataTransferMappings.ServiceAccessDetails?.ProxyConnection);
                    var sMsg = anSnowClient.GetServiceNowOathToken();

                    // All three fetchers share one client and get the same defaults. Only the
                    // table and database-view fetchers get a column list, because
                    // ReadCurrentColumnNames is not called for the report fetcher.
                    var oSnowTable = new ServiceNowTablesFetch(_oServiceNowExtConfig, _LogWriter, _DirPath, anSnowClient);
                    AssignDefaultParameters(oSnowTable, iDataTransferMappings, oImportScheme);
                    ReadCurrentColumnNames(oSnowTable, oCurrentEntry, sLastUpdateDate, false);

                    var oSnowReport = new ServiceNowReportsFetch(_oServiceNowExtConfig, _LogWriter, _DirPath, anSnowClient);
                    AssignDefaultParameters(oSnowReport, iDataTransferMappings, oImportScheme);

                    var oSnowDatabase = new ServiceNowDatabaseViewFetch(_oServiceNowExtConfig, _LogWriter, _DirPath, anSnowClient);
                    AssignDefaultParameters(oSnowDatabase, iDataTransferMappings, oImportScheme);
                    ReadCurrentColumnNames(oSnowDatabase, oCurrentEntry, sLastUpdateDate, false);

                    iDataTransferMappings.GenericConnectivity.Dataconnections.ForEach((oDataCon) =>
                    {
                        // When this connection's timeout needs a new client, the shared client is
                        // rebuilt with that timeout and assigned again to all three fetchers.
                        if(anSnowClient.IsNewClientRequired(oDataCon.Timeout))
                        {
                            anSnowClient.CreateHttpClient(iDataTransferMappings.ServiceAccessDetails?.ProxyConnection,oDataCon.Timeout);
                            oSnowTable._snowHttpClient = anSnowClient;
                            oSnowReport._snowHttpClient = anSnowClient;
                            oSnowDatabase._snowHttpClient = anSnowClient;
                        }

                        oDataCon.Entry.ForEach((iEntry)=> 
                        {
                            // For example, entry "incident" on connection "Prod" gives "incident
                            // (Prod)", which matches a display name of "INCIDENT (prod)".
                            var sCurrentProcessingEntryName = $"{iEntry.Name} ({oDataCon.DataConnectionName})";
                            if (!String.Equals(sCurrentProcessingEntryName, sCurrentEntryName, StringComparison.OrdinalIgnoreCase))
                            {
                                return;
                            }


                            // A token message stops this entry only when AutomaticSwitchToBasic is
                            // off. With it on, the message is ignored and fetching goes ahead.
                            if(!string.IsNullOrWhiteSpace(sMsg) && !iDataTransferMappings.ServiceAccessDetails.AutomaticSwitchToBasic)
                            {
                                FileHelper.WriteLogs(sMsg, _LogWriter, AlfaLogEntryType.ERROR);
                                return;
                            }
                            // The first matched entry logs the time since the method began, which
                            // includes the token request. Later matches log the time since the
                            // previous matched entry.
                            difference = DateTime.UtcNow.Subtract(startDateTime);
                            startDateTime = DateTime.UtcNow;

                            FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Time to authenticate: {0} seconds"), difference.TotalSeconds), _LogWriter, AlfaLogEntryType.INFO);
                            dataConName = oDataCon.DataConnectionName;
                            switch (oDataCon.Type)
                            {
                                case ServiceNowFetchType.Table:
                                    oSnowTable.GetTables(iDataTransferMappings.ServiceAccessDetails, oDataCon, iEntry);
                                    break;
                                case ServiceNowFetchType.Report:
                                    oSnowReport.GetReports(oDataCon, iEntry);
                                    break;
                                case ServiceNowFetchType.DatabaseView:
                                    // A non-JSON database view first runs the table fetcher's
                                    // multi-call status check. Its record count is then copied to
                                    // the database fetcher before the view is fetched.
                                    if (!oDataCon.UseJson)
                                    {
                                        oSnowTable.GetMultiCallStatus(iEntry);
                                        oSnowDatabase.lSNOWRecordCount = oSnowTable.lSNOWRecordCount;
                                        oSnowDatabase.GetDatabaseViews(oDataCon, iEntry);
                                    }
                                    else
                                    {
                                        // A JSON database view is fetched through the table
                                        // fetcher. Column names are read again with bUseJSON true,
                                        // so the entry's attribute columns are listed even when
                                        // the instruction includes all columns.
                                        ReadCurrentColumnNames(oSnowTable, oCurrentEntry, sLastUpdateDate, oDataCon.UseJson);
                                        oSnowTable.GetTables(iDataTransferMappings.ServiceAccessDetails, oDataCon, iEntry);
                                    }
                                    break;
                            }
                        });
                    });
                });

                // Measures from the last reset, so this covers the final matched entry's fetch, or
                // the whole run if nothing matched, and labels it with dataConName.
                difference = DateTime.UtcNow.Subtract(startDateTime);
                string logMesssage = string.Format(ExtensionsTr.Translate("Time to execute connection {0}: {1} seconds."), dataConName, difference.TotalSeconds);
                FileHelper.WriteLogs(logMesssage, _LogWriter, AlfaLogEntryType.INFO);
                logMesssage.WriteToLogHelper(LogSubjects.REST, LogHelperType.Info);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Error while executing ServiceNow datagetter: {0}"), ex.GetCombinedMessageFromAllExceptions()), _LogWriter, AlfaLogEntryType.ERROR);
            }
        }

        /// <summary>
        /// Returns one ServiceNowSchemeInfo for each requested entry that CreateSchemeEntry
        /// produces. When the token call returned a message, a failed entry carrying that message
        /// is added as well. Setting CaseInsensitive makes name lookups ignore case, and it also
        /// changes the caller's array.
        /// </summary>
        public List<ServiceNowSchemeInfo> CreateSchemas(AlfaStrArray oAlfaArrayTableNames)
        {
            List<ServiceNowSchemeInfo> lstSnowInfo = new List<ServiceNowSchemeInfo>();
            oAlfaArrayTableNames.CaseInsensitive = true;
            _oServiceNowExtConfig?.DataTransferMappings?.lstDataTransferMapping?.ForEach((iDataTransferMappings) =>
            {
                if(!iDataTransferMappings.IsActive)
                {
                    return;
                }
                var anSnowClient = new ServiceNowHttpClient(iDataTransferMappings.ServiceAccessDetails);
                anSnowClient.CreateHttpClient(iDataTransferMappings.ServiceAccessDetails?.ProxyConnection);
                var sMsgToken = anSnowClient.GetServiceNowOathToken();

               
                iDataTransferMappings.GenericConnectivity.Dataconnections.ForEach((oDataCon) =>
                {
                    oDataCon.Entry.ForEach((itemEntry)=>
                    {
                        // These defaults stand when the connection type matches no branch: an
                        // empty scheme and name, with status true.
                        var sEntryScheme = string.Empty;
                        string sEntryName = string.Empty;
                        bool bStatus = true;
                        List<ColumnDetail> allColumnDetails = new List<ColumnDetail>();

                        string sEntryMessageName = string.Format("{0} ({1})", itemEntry.Name, oDataCon.DataConnectionName);

                        // Entries that lack a name or an ID are skipped silently.
                        if (string.IsNullOrWhiteSpace(itemEntry.Name) || string.IsNullOrWhiteSpace(itemEntry.ID))
                        {
                            return;
                        }
                        // Only entries listed in oAlfaArrayTableNames as "Name
                        // (DataConnectionName)" get a scheme, for example "incident (Prod)".
                        if(!oAlfaArrayTableNames.Contains(sEntryMessageName))
                        {
                            return;
                        }
                        // A token message adds a failed entry for the connection. Processing stops
                        // there when ServiceAccessDetails exists and AutomaticSwitchToBasic is
                        // off. Otherwise scheme creation still runs, so the list can hold both a
                        // failed entry and a built entry for the same name.
                        if (!String.IsNullOrWhiteSpace(sMsgToken))
                        {
                            lstSnowInfo.Add(new ServiceNowSchemeInfo(
                                    oDataCon.DataConnectionName,
                                    string.Empty,
                                    string.Empty,
                                    string.Empty)
                            {
                                Success = false,
                                SchemeContent = sMsgToken
                            });
                            if(iDataTransferMappings.ServiceAccessDetails != null && !iDataTransferMappings.ServiceAccessDetails.AutomaticSwitchToBasic)
                            {
                                return;
                            }
                        }
                       
                        // The client is rebuilt when this connection's timeout needs it, before
                        // any schema request is made.
                        if(anSnowClient.IsNewClientRequired(oDataCon.Timeout))
                        {
                            anSnowClient.CreateHttpClient(iDataTransferMappings.ServiceAccessDetails?.ProxyConnection, oDataCon.Timeout);
                        }

                        // A new table fetcher per entry keeps column details from one entry out of
                        // the next. The report and view helpers reuse its client.
                        ServiceNowTablesFetch oSnowTable = new ServiceNowTablesFetch(_oServiceNowExtConfig, anSnowClient);
                        if (oDataCon.Type.Equals(ServiceNowFetchType.Table))
                        {
                            sEntryScheme = CreateTableScheme(oSnowTable, iDataTransferMappings,itemEntry, oDataCon, sEntryMessageName, allColumnDetails, out sEntryName, out bStatus);
                        }
                        else if (oDataCon.Type.Equals(ServiceNowFetchType.Report))
                        {
                            sEntryScheme = CreateReportScheme(oSnowTable, itemEntry, oDataCon, sEntryMessageName, out sEntryName, out bStatus);
                        }
                        else if (oDataCon.Type.Equals(ServiceNowFetchType.DatabaseView))
                        {
                            sEntryScheme = CreateDatabaseViewScheme(oSnowTable, oDataCon, itemEntry, sEntryMessageName, allColumnDetails, out sEntryName, out bStatus);
                        }
                        // If CreateSchemeEntry returns null, nothing is added for this entry, even
                        // when building the scheme failed.
                        var oSchemeEntry = oSnowTable.CreateSchemeEntry(oDataCon, sEntryName, itemEntry.Name, sEntryScheme);
                        if(oSchemeEntry != null)
                        {
                            oSchemeEntry.ColDetails = allColumnDetails;
                            oSchemeEntry.FetchType = oDataCon.Type;
                            oSchemeEntry.Success = bStatus;
                            oSchemeEntry.ColumnPrefix = oDataCon.Prefix;
                            oSchemeEntry.CreateEntryAsJson = oDataCon.UseJson;
                            lstSnowInfo.Add(oSchemeEntry);
                        }
                    });
                });
            });
            return lstSnowInfo;
        }

        /// <summary>
        /// Builds the view scheme. It also runs CreateTableSchema on the same ID with display
        /// values on, discarding that text but keeping the column details left in
        /// _AllColumnDetails. The name uses csv; for example, connection "Prod" and entry "v_inc"
        /// give "Prod_v_inc.csv".
        /// </summary>
        private string CreateDatabaseViewScheme(ServiceNowTablesFetch oSnowTable,
                                                ServiceNowDataConnection oDataCon,
                                                EntryInfo itemEntry,
                                                string sEntryMessageName,
                                                List<ColumnDetail> allColumnDetails,
                                                out string sEntryName,
                                                out bool bStatus)
        {
            bStatus = true;
            ServiceNowDatabaseViewFetch oSnowDatabase = new ServiceNowDatabaseViewFetch(_oServiceNowExtConfig, oSnowTable._snowHttpClient);
            string sScheme = oSnowDatabase.CreateDatabaseViewSchema(itemEntry.ID, itemEntry.Name);

            oSnowTable.CreateTableSchema(itemEntry.ID, true);

            sEntryName = string.Format("{0}_{1}.{2}", oDataCon.DataConnectionName, itemEntry.Name, "csv");
            if(oSnowTable._AllColumnDetails != null)
            {
                allColumnDetails.AddRange(oSnowTable._AllColumnDetails);
            }

            // An empty view scheme is replaced by a formatted error naming the type, the ID and
            // the entry, with status false. Column details gathered above stay in the list either
            // way.
            if (string.IsNullOrWhiteSpace(sScheme))
            {
                sScheme = string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_CREATE_ERROR), ServiceNowFetchType.DatabaseView.ToString(), itemEntry.ID, sEntryMessageName);
                bStatus = false;
            }

            // Temp files of the view fetcher are cleaned up on both success and failure.
            oSnowDatabase.CleanupTempFiles();

            return sScheme;
        }

        /// <summary>
        /// Checks the report type first, and only a valid report is sampled through
        /// CreateReportSchema. On failure, any {0} in the validation message is filled with the
        /// entry name and status is false. Report schemes add no column details.
        /// </summary>
        private string CreateReportScheme(ServiceNowTablesFetch oSnowTable,
                                            EntryInfo itemEntry,
                                            ServiceNowDataConnection oDataCon,
                                            string sEntryMessageName,
                                            out string sEntryName,
                                            out bool bStatus)
        {
            string sMsg = string.Empty;
            var sEntryScheme = string.Empty;
            bStatus = true;
            ServiceNowReportsFetch oSnowReport = new ServiceNowReportsFetch(_oServiceNowExtConfig, oSnowTable._snowHttpClient);
            sEntryName = string.Format("{0}_{1}.{2}", oDataCon.DataConnectionName, itemEntry.Name, "csv");
            if (ValidateReportForCreatingScheme(oSnowTable,itemEntry.ID, ref sMsg))
            {
                sEntryScheme = oSnowReport.CreateReportSchema(itemEntry.ID, itemEntry.Name);
            }
            else
            {
                sEntryScheme = string.Format(sMsg, sEntryMessageName);
                bStatus = false;
            }
            oSnowReport.CleanupTempFiles();
            return sEntryScheme;
        }

        /// <summary>
        /// Requests the table schema, including display values when the connection's
        /// IncludeDisplayValue asks for them, and names the entry with the xml extension. A
        /// response that contains "&lt;error&gt;" or is blank counts as a failure.
        /// </summary>
        private static string CreateTableScheme(ServiceNowTablesFetch oSnowTable, 
                                                DataTransferMapping iDataTransferMappings, 
                                                EntryInfo itemEntry, 
                                                ServiceNowDataConnection oDataCon,
                                                string sEntryMessageName, 
                                                List<ColumnDetail> allColumnDetails, 
                                                out string sEntryName,
                                                out bool bStatus)
        {
            var sEntryScheme = oSnowTable.CreateTableSchema(itemEntry.ID, oDataCon.IncludeDisplayValue);
            bStatus = true;
            sEntryName = string.Format("{0}_{1}.{2}", oDataCon.DataConnectionName, itemEntry.Name, "xml");
            if (sEntryScheme.Contains("<error>") || string.IsNullOrWhiteSpace(sEntryScheme))
            {
                // A non-blank error response becomes the message from GetErrorMessage, with the
                // entry name filled in. A blank response falls back to the fetcher's
                // sErrorMessage.
                sEntryScheme = !string.IsNullOrWhiteSpace(sEntryScheme)
                            ? string.Format(oSnowTable.GetErrorMessage(sEntryScheme), sEntryMessageName)
                            : oSnowTable.sErrorMessage;
                bStatus = false;
            }
            else
            {
                // Column details are copied and temp files cleaned up only on success. A failed
                // table schema contributes no columns.
                allColumnDetails.AddRange(oSnowTable._AllColumnDetails);
                oSnowTable.CleanupTempFiles();
            }
            return sEntryScheme;
        }

        /// <summary>
        /// sMsg may be set by the report-type lookup or by the validation. It is the error text the
        /// caller formats when false is returned.
        /// </summary>
        private bool ValidateReportForCreatingScheme(ServiceNowTablesFetch oSNOWFetch,string sReportID, ref string sMsg)
        {
            string sReportType = oSNOWFetch.GetReportType(sReportID, ref sMsg);

            return oSNOWFetch.ValidateReportForCreatingScheme(sReportType, ref sMsg);
        }

        /// <summary>
        /// Copies the mapping's defaults onto the fetcher, using fallbacks for values of 0: timeout
        /// 60, page size 100, max record count 1000.
        /// </summary>
        private void AssignDefaultParameters(ServiceNowAPIFetch oSNOWFetch, DataTransferMapping iDataTransferMappings, ADIF_ImportScheme oImportScheme)
        {
            oSNOWFetch.ImportScheme = oImportScheme;
            oSNOWFetch.iDefaultTimeout = iDataTransferMappings.GenericConnectivity.DefaultTimeout != 0
                                                    ? iDataTransferMappings.GenericConnectivity.DefaultTimeout
                                                    : 60;
            oSNOWFetch.iDefaultPageSize = iDataTransferMappings.GenericConnectivity.DefaultPageSize != 0
                                                    ? iDataTransferMappings.GenericConnectivity.DefaultPageSize
                                                    : 100;
            oSNOWFetch.iDefaultRecordCount = iDataTransferMappings.GenericConnectivity.DefaultMaxRecordCount != 0
                                                    ? iDataTransferMappings.GenericConnectivity.DefaultMaxRecordCount
                                                    : 1000;
            // The thread count accepts -1 and positive values. A value of 0 or anything below -1
            // becomes 8; for example, -5 gives 8, while -1 and 4 pass through unchanged.
            var iThreadcount = iDataTransferMappings.GenericConnectivity.DefaultMaxThreadCount;
            oSNOWFetch.iDefaultMaxThreadCount = iThreadcount != 0 && iThreadcount >= -1
                                                    ? iThreadcount
                                                    : 8;
        }

        /// <summary>
        /// Sets the fetcher's column list and net-change date from the current import entry and the
        /// last update date.
        /// </summary>
        private void ReadCurrentColumnNames(ServiceNowAPIFetch oSnowFetch, ADIF_ImportEntry oCurrentEntry, string sLastUpdateDate, bool bUseJSON)
        {
            // Without an entry or attributes, the fetcher's existing column list and net-change
            // date are left as they were.
            if (oCurrentEntry == null || oCurrentEntry.Attributes == null || oCurrentEntry.Attributes.Count <= 0)
            {
                return;
            }
            // From here the list is reset, so a null execution instruction leaves it empty.
            oSnowFetch._lstColumnNames = new List<string>();
            var oExecInst = BriritorServiceNowCommon.DeSerializeExecutionInstruction(oCurrentEntry.ExecutionInstructions);
            if (oExecInst == null)
            {
                return;
            }
            // Attribute columns are listed when the instruction does not include all columns, or
            // whenever JSON is used. Otherwise the list stays empty.
            if (!oExecInst.bIncludeAllColumns || bUseJSON)
            {
                for (int i = 0; i < oCurrentEntry.Attributes.Count; i++)
                {
                    oSnowFetch._lstColumnNames.Add(oCurrentEntry.Attributes[i].Column);
                }
            }
            // The net-change parameter is built only when a last update date is given. Otherwise
            // sNetChangeDate keeps its prior value.
            if (!string.IsNullOrWhiteSpace(sLastUpdateDate))
            {
                oSnowFetch.sNetChangeDate = BriritorServiceNowCommon.CreateNetChangeParameter(oExecInst.NetChangeFields, sLastUpdateDate);
            }
        }
    }

}
