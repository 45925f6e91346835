/*
 * Fetches ServiceNow reports as CSV text through the sys_report_template.do endpoint, using an
 * HTTP client passed in by the caller. GetReports pulls up to a record limit for an import entry
 * and saves it under the entry's root-node name. CreateReportSchema requests a single record to
 * obtain the header for a scheme. Both request paths refresh the token and retry once on a 401.
 * Any other failure is logged and yields an empty string.
 */
using System;
using System.Net;
using System.Net.Http;
using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    public class ServiceNowReportsFetch : ServiceNowAPIFetch
    {
        /// <summary>
        /// Uses the caller's client instead of creating its own; the base class receives the
        /// config, log writer and directory.
        /// </summary>
        public ServiceNowReportsFetch(ServiceNowExtensionConfig extCnfg, ADIF_LogWriter oLogWriter, string sDir,ServiceNowHttpClient anSnowHttpClient)
            : base(extCnfg, oLogWriter, sDir)
        {
            this._snowHttpClient = anSnowHttpClient;
        }

        public ServiceNowReportsFetch(ServiceNowExtensionConfig extCnfg, ServiceNowHttpClient anSnowHttpClient)
            : base(extCnfg)
        {
            this._snowHttpClient = anSnowHttpClient;

        }
        /// <summary>
        /// The returned value is the CSV response body with its header line updated, not a path. It
        /// is empty when the request failed. The same text is passed to SaveContentFiles under the
        /// report name with the csv extension.
        /// </summary>
        public string CreateReportSchema(string sReportID, string sReportName)
        {
            string sFilePath = MakeReportSchema(sReportID,false);
            SaveContentFiles(sFilePath, sReportName, "csv");
            return sFilePath;
        }

        public void GetReports(ServiceNowDataConnection oDataConnection, EntryInfo reportItem)
        {
            if (oDataConnection == null)
            {
                return;
            }
            string sEntryMessageName = string.Format("{0} ({1})", reportItem.Name, oDataConnection.DataConnectionName);

            // In GetRootNode's tuple, a blank first or second item means no configured entry, and
            // a false third item means the entry is inactive. Both cases log an info message and
            // stop.
            var tpRootNode = GetRootNode(sEntryMessageName);
            if (string.IsNullOrWhiteSpace(tpRootNode.Item1) || string.IsNullOrWhiteSpace(tpRootNode.Item2))
            {
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_READINFO_NOENTRY), reportItem.Name, oDataConnection.DataConnectionName), this._LogWriter, AlfaLogEntryType.INFO);
                return;
            }

            if (!tpRootNode.Item3)
            {
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_READINFO_INACTIVE), reportItem.Name, oDataConnection.DataConnectionName), this._LogWriter, AlfaLogEntryType.INFO);
                return;
            }
            // Passes the connection's record limit and timeout. Values of 0 or less are replaced
            // with the fetcher's defaults inside MakeReportCall.
            string sFilePath = MakeReportCall(reportItem.ID, oDataConnection.MaxRecordCount, oDataConnection.Timeout, false);
            // An empty result means the call failed and was already logged, so nothing is saved.
            if (string.IsNullOrEmpty(sFilePath))
            {
                return;
            }
            // The header line is rewritten before the CSV is saved under the root node's first
            // item.
            sFilePath = BriritorServiceNowCommon.UpdateCSVHeaderLine(sFilePath, string.Empty);
            SaveContentFiles(sFilePath, tpRootNode.Item1, "csv");
        }

        /// <summary>
        /// Builds the CSV report request. For example, report id "r1" with a limit of 0 and
        /// iDefaultRecordCount 1000 requests
        /// "sys_report_template.do?CSV&amp;jvar_report_id=r1&amp;sysparm_record_count=1000".
        /// Returns the response body, or an empty string on a non-success status or an exception.
        /// </summary>
        private string MakeReportCall(string reportid, int maxrecordcount, int timeout, bool retryauth)
        {
            string sFilePath = string.Empty;
            maxrecordcount = maxrecordcount <= 0 ? iDefaultRecordCount : maxrecordcount;
            timeout = timeout <= 0 ? iDefaultTimeout : timeout;
            string sTableReportName = $"sys_report_template.do?CSV&jvar_report_id={reportid}&sysparm_record_count={maxrecordcount}";
            try
            {
                HttpResponseMessage snowResponse = _snowHttpClient.GetHttpResponse(sTableReportName,true,false);
                // A 401 triggers one token refresh and a single retry with retryauth true. A
                // second 401 falls through to the error branch and is logged.
                if (snowResponse.StatusCode == HttpStatusCode.Unauthorized && !retryauth)
                {
                    _snowHttpClient.GetServiceNowOathToken();
                        // Retry again after refreshing the token
                    return MakeReportCall(reportid, maxrecordcount, timeout, true);
                }
                if (snowResponse.IsSuccessStatusCode)
                {
                    sFilePath = snowResponse.Content.ReadAsStringAsync().Result;
                }
                else
                {
                    var sSnowResp = snowResponse.Content.ReadAsStringAsync().Result + " Reason : " + snowResponse.ReasonPhrase;
                    string sMsg = string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWCLIENTERROR_HTTPRESPONSEMSG), sSnowResp);
                    sMsg.WriteToLogHelper(LogSubjects.REST);
                }
            }
            catch (Exception ex)
            {
                // When the exception chain holds a TLS authentication failure, _sErrorMessage is
                // set to the certificate error and logged, in addition to the general REST log.
                if (ex.HasInnerExceptionOfType(typeof(System.Security.Authentication.AuthenticationException)))
                {
                    _sErrorMessage = BriritorServiceNowConstants.SNOWCLIENTERROR_CERTIFICATERROR;
                    FileHelper.WriteLogs(_sErrorMessage, this._LogWriter, AlfaLogEntryType.INFO);
                }
                ("Response from SNOW Server error : " + ex.GetCombinedMessageFromAllExceptions()).WriteToLogHelper(LogSubjects.REST, LogHelperType.Info);
            }
            ("Response from SNOW Server : " + sFilePath).WriteToLogHelper(LogSubjects.REST, LogHelperType.Info);
            return sFilePath;
        }
        #region Schema Methods
        /// <summary>
        /// Requests sysparm_record_count=1, so the response is kept small, and the header line is
        /// updated before returning. Retry and error handling follow MakeReportCall.
        /// </summary>
        private string MakeReportSchema(string reportid, bool retryauth)
        {
            string sFilePath = string.Empty;
            string sTableReportName = "sys_report_template.do?CSV&sysparm_record_count=1&jvar_report_id="+ reportid;
            try
            {
                HttpResponseMessage snowResponse = _snowHttpClient.GetHttpResponse(sTableReportName, true, false);
                if (snowResponse.StatusCode == HttpStatusCode.Unauthorized && !retryauth)
                {
                    _snowHttpClient.GetServiceNowOathToken();

                    // Retry again after refreshing the token
                    return MakeReportSchema(reportid, true);
                }
                if (snowResponse.IsSuccessStatusCode)
                {
                    sFilePath = snowResponse.Content.ReadAsStringAsync().Result;
                    sFilePath = BriritorServiceNowCommon.UpdateCSVHeaderLine(sFilePath,string.Empty);
                }
                else
                {
                    var sSnowResp = snowResponse.Content.ReadAsStringAsync().Result + " Reason : " + snowResponse.ReasonPhrase;
                    string sMsg = string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWCLIENTERROR_HTTPRESPONSEMSG), sSnowResp);
                    sMsg.WriteToLogHelper(LogSubjects.REST);
                }
            }
            catch (Exception ex)
            {
                if (ex.HasInnerExceptionOfType(typeof(System.Security.Authentication.AuthenticationException)))
                {
                    _sErrorMessage = BriritorServiceNowConstants.SNOWCLIENTERROR_CERTIFICATERROR;
                    FileHelper.WriteLogs(_sErrorMessage, this._LogWriter, AlfaLogEntryType.INFO);
                }
                ("Response from SNOW Server error : " + ex.GetCombinedMessageFromAllExceptions()).WriteToLogHelper(LogSubjects.REST, LogHelperType.Info);
            }
            ("Response from SNOW Server : " + sFilePath).WriteToLogHelper(LogSubjects.REST, LogHelperType.Info);
            return sFilePath;
        }
        #endregion
    }
}
