/*
 * Sends the rows of a report to ServiceNow as SOAP insertMultiple calls, one call per page of
 * rows. OnProcessEntry reads the entry's execution instruction and runs the report, adding a
 * net-change argument and the scheme parameters. It then reads the thread count, page size and
 * timeout, which also loads the connection mapping into _oConfigDetails, and maps each web service
 * field to a report column. Before any post it checks that the mapped fields still exist in
 * ServiceNow. Pages are built and posted in parallel, and each response is summarised per table
 * and status. In verbose mode the request/response pairs are kept in _lstSnowResDetail under a
 * lock and written to ALFA_ADIF_SESSION_DETAIL after every page has finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using Newtonsoft.Json;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    [AlfaClass("ADIF_ExportHandler")]
    public class ServiceNowExportInvoker : AlfaExecutable
    {
        /// <summary>
        /// Assigned in OnProcessEntry only after the report has returned rows. Methods that run
        /// after that point write their progress through it.
        /// </summary>
        private ADIF_LogWriter _oLogWriter;
        /// <summary>
        /// Replaced by PrepareCurrentDataTransMapping, which can leave it null. Holds the service
        /// access details (base URL, proxy) used by PrepareSOAPPOST and CheckStructureUpdates, and
        /// the connectivity defaults read by ReadEnvironmentDetails.
        /// </summary>
        private DataTransferMapping _oConfigDetails = new DataTransferMapping();
        /// <summary>
        /// Built from the scheme name, model source and user arguments. PushReqResToDB uses it both
        /// as SESSION_ID and to look up the BELONGSTO reference.
        /// </summary>
        private string _sADIFSessionID = string.Empty;
        /// <summary>
        /// Serialises adds to _lstSnowResDetail, because PubReqResToObj is called from the parallel
        /// page workers.
        /// </summary>
        private readonly object _lockme = new object();
        /// <summary>
        /// One entry per posted page that reached PubReqResToObj. It is flushed once by
        /// PushReqResToDB.
        /// </summary>
        private List<SNOWResponseDetails> _lstSnowResDetail = new List<SNOWResponseDetails>();
        /// <summary>
        /// Literal argument text that is treated, case-insensitively, as "no value".
        /// </summary>
        private string sNull = "null";

        /// <summary>
        /// Kept so that UpdateParameters can read the scheme parameters while the report runs.
        /// </summary>
        private ADIF_Export _process;

        #region Main-Entry

        /// <summary>
        /// Entry point of the export: executes the report and sends its records to ServiceNow in pages
        /// </summary>
        /// <param name="anExportSet"></param>
        /// <param name="anEntry"></param>
        [AlfaMethod("ADIF_ExportHandler", "OnProcess")]
        public void OnProcessEntry(ADIF_Export anExportSet, ADIF_ExportEntry anEntry)
        {
            // Must be set before ProcessReportToGetRecords runs, because UpdateParameters reads
            // it.
            _process = anExportSet;
            // The elapsed time from here is logged only when the method finishes without an
            // exception.
            DateTime dtStart = DateTime.UtcNow;
            string strMsgSummary = string.Empty;

            try
            {
                // Used as the prefix of the per-page request and response files.
                string sFileName = anExportSet.TempDir;

                //read the instructions from entry
                EntryExecutionInstruction? oSNOWExecInstruct = BriritorServiceNowCommon.DeSerializeExecutionInstruction(anEntry.ExecutionInstructions);

                //process the report and get the records
                AlfaDataSet? arSets = ProcessReportToGetRecords(oSNOWExecInstruct?.SelectedReport, oSNOWExecInstruct?.NetChangeFields?.FirstOrDefault(), anExportSet.Arguments, anEntry);
                // Null when the report failed, because ProcessReportToGetRecords logs the error
                // and returns null. Both null and zero rows end the export quietly, without any
                // post.
                if (arSets == null || arSets.Rows.Count <= 0)
                {
                    FileHelper.WriteLogs(ExtensionsTr.Translate("No records are available to export.", true), anExportSet.LogWriter, AlfaLogEntryType.INFO);
                    return;
                }

                _oLogWriter = anExportSet.LogWriter;
                (int iMaxThreadCount, int iPageSize, int iTimeOut) = ReadEnvironmentDetails(oSNOWExecInstruct);
                _sADIFSessionID = CommonUtils.GetADIFSessionID(anEntry.Scheme.Name, Cntx.ModelSource, anExportSet.Arguments.GetUserArgsAsString(false));

                // Ranges are [from, to). With 250 rows and a page size of 100 this gives (0,100),
                // (100,200) and (200,250), which means three POSTs.
                OrderablePartitioner<Tuple<int, int>> rangePartitioner = Partitioner.Create(0, arSets.Rows.Count, iPageSize);

                // A local lock, so only one worker at a time builds its page's XML. Posting
                // happens outside it, so the pages still post concurrently.
                object oLockMe = new object();
                strMsgSummary = $"{oSNOWExecInstruct?.DataConnectionName} - {oSNOWExecInstruct?.DataConnectionEntryName} with record count {arSets.Rows.Count}";

                //Map each web service field to its report column
                Dictionary<string, string> dtColumnDetails = new Dictionary<string, string>();
                // Only attributes that have both a class and a property name are mapped. A
                // repeated WSFieldName makes Dictionary.Add throw, and the outer catch turns that
                // into an AlfaDataGetterException.
                oSNOWExecInstruct?.EntrylstAttributes.EntryAttributesDetail.ForEach(item =>
                {
                    if (!string.IsNullOrWhiteSpace(item.BriritorClassName) && !string.IsNullOrWhiteSpace(item.BriritorPropertyName))
                    {
                        string sClass = GetAlfaClassName(oSNOWExecInstruct, item);
                        dtColumnDetails.Add(item.WSFieldName, sClass);
                    }
                });

                // Missing columns are only logged here. CreateRecord later leaves them out of each
                // record.
                ValidateColumns(arSets, dtColumnDetails);

                NumberFormatInfo oEntryNumberFormatInfo = AlfaUtils.GetNumberFormat(anEntry);

                // One client, with the configured timeout, is shared by every page worker.
                var oSnowClient = new ServiceNowHttpClient(_oConfigDetails?.ServiceAccessDetails);
                oSnowClient.CreateHttpClient(_oConfigDetails?.ServiceAccessDetails?.ProxyConnection, iTimeOut);

                // If any mapped field has disappeared from the ServiceNow web service, the whole
                // export stops before the first page is sent.
                if (CheckStructureUpdates(oSNOWExecInstruct, oSnowClient))
                {
                    var sStructureUpdates = string.Format(ExtensionsTr.Translate("The structure of the ServiceNow report does not match the design time assumptions. The integration scheme {0} cannot be executed. Please review and adjust the ADIF scheme.", true), anEntry.Name);
                    FileHelper.WriteLogs(sStructureUpdates, _oLogWriter, AlfaLogEntryType.ERROR);
                    FileHelper.WriteToLogHelper(sStructureUpdates, LogSubjects.General, LogHelperType.Error);
                    throw new AlfaDataGetterException(sStructureUpdates);
                }

                // The degree of parallelism comes from ReadEnvironmentDetails, where -1 means no
                // limit for Parallel.ForEach.
                Parallel.ForEach(rangePartitioner, new ParallelOptions { MaxDegreeOfParallelism = iMaxThreadCount }, (aRange, loopState) =>
                {
                    var strRecords = string.Empty;
                    var sPageSetID = string.Empty;
                    lock (oLockMe)
                    {
                        // A new GUID for each page. It becomes DETAIL_ID and appears in the insert
                        // summary, so a logged response can be matched to its stored request.
                        sPageSetID = AlfaGuid.New();
                        // Item2 is exclusive, so each row belongs to exactly one page.
                        for (int i = aRange.Item1; i < aRange.Item2; i++)
                        {
                            strRecords += CreateRecord(arSets, i, sPageSetID, dtColumnDetails, anEntry.DateFormat, oEntryNumberFormatInfo, anEntry);
                        }
                    }

                    // For the range (100,200) the name ends in "_100_200_". PrepareSOAPPOST
                    // appends "_req.xml" or "_res.xml" to it.
                    string sMessageFileName = $"{sFileName}{anEntry.Name}-{oSNOWExecInstruct?.EntryWebServiceInfo.WebServiceID}_{aRange.Item1}_{aRange.Item2}_";

                    // The node name is "connection_entry" and is stored as SCHEME_NAME. Failures
                    // inside a page are logged there and do not stop the other pages.
                    PrepareSOAPPOST(oSNOWExecInstruct?.EntryWebServiceInfo.WebServiceID, strRecords, sMessageFileName, sPageSetID, $"{oSNOWExecInstruct?.DataConnectionName}{"_"}{oSNOWExecInstruct?.DataConnectionEntryName}", anEntry.GetRealEncoding(), iTimeOut, oSnowClient);
                });

                //Iterate the list and push the Response to DB
                FileHelper.WriteToLogHelper($"{_lstSnowResDetail.Count} is available to write into ALFA_ADIF_SESSION_DETAIL", LogSubjects.General, LogHelperType.Info);
                // Runs only after Parallel.ForEach has returned, so no worker is still adding to
                // the list.
                PushReqResToDB();
            }
            catch (Exception ex)
            {
                // Every failure, including the structure-check exception, is logged and rethrown
                // wrapped. The elapsed-time line is then not written.
                string sCombinedMessage = ex.GetCombinedMessageFromAllExceptions();
                FileHelper.WriteLogs(sCombinedMessage, anExportSet?.LogWriter, AlfaLogEntryType.ERROR);
                throw new AlfaDataGetterException(ExtensionsTr.Translate("Execution stopped ", true) + sCombinedMessage);
            }
            TimeSpan tsElapsed = DateTime.UtcNow.Subtract(dtStart);
            FileHelper.WriteLogs($"{strMsgSummary} executed in {tsElapsed.TotalSeconds} seconds.", _oLogWriter, AlfaLogEntryType.INFO);
        }

        /// <summary>
        /// Checks every mapped column name against the report result and only logs each one it
        /// cannot find. An empty mapping or a null data set is simply ignored.
        /// </summary>
        private void ValidateColumns(AlfaDataSet oRecordDataSet, Dictionary<string, string> dtColumnDetails)
        {
            if (oRecordDataSet == null || dtColumnDetails == null || dtColumnDetails.Count <= 0)
                return;

            foreach (KeyValuePair<string, string> item in dtColumnDetails)
            {
                // This column is added by ProcessReportToGetRecords itself, not by the report, so
                // it is not checked.
                if (string.Equals(item.Value, "NA.PageSetREFSTR", StringComparison.OrdinalIgnoreCase))
                    continue;

                if (oRecordDataSet.GetColIndex(item.Value) < 0)
                    FileHelper.WriteLogs("Column " + item.Value + " could not be found, in report response.", _oLogWriter, AlfaLogEntryType.INFO);
            }
        }

        #endregion

        /// <summary>
        /// To Create a single XML record instance
        /// </summary>
        /// <param name="oRecordDataSet"></param>
        /// <param name="iRowIdx"></param>
        /// <param name="pagesetID"></param>
        /// <param name="dtColumnDetails"></param>
        /// <param name="sDateTimeFormat"></param>
        /// <param name="oEntryNumberFormatInfo"></param>
        /// <returns></returns>
        private string CreateRecord(AlfaDataSet oRecordDataSet, int iRowIdx, string pagesetID, Dictionary<string, string> dtColumnDetails, string sDateTimeFormat, NumberFormatInfo oEntryNumberFormatInfo, ADIF_ExportEntry anEntry)
        {
            // Builds one <record> element with a child for each mapped field that exists in the
            // report. Rows are read by index, so iRowIdx must lie inside the partition range.
            AlfaDataSetRow anInst = oRecordDataSet.Rows[iRowIdx];
            string strRecord = "<record>";

            foreach (KeyValuePair<string, string> item in dtColumnDetails)
            {
                //We need to skip the as its system defined
                if (string.Equals(item.Value, "NA.PageSetREFSTR", StringComparison.OrdinalIgnoreCase))
                    continue;

                int iColIdx = oRecordDataSet.GetColIndex(item.Value);
                // A column the report does not return is left out, so the record has fewer
                // elements than the mapping.
                if (iColIdx < 0)
                    continue;

                string propValue = pagesetID;
                AlfaValueType retType = oRecordDataSet.ValueTypes[iColIdx];
                // Date and DateTime values use the entry's date format.
                if (retType == AlfaValueType.DateTime || retType == AlfaValueType.Date)
                {
                    propValue = AlfaUtils.FormatDate(anInst.GetDate(iColIdx), sDateTimeFormat);
                }
                else if (retType == AlfaValueType.Real)
                {
                    // The "N" format adds group separators and uses the format info's decimal
                    // digits. With a comma separator, a dot decimal and 2 digits, 1234.5 becomes
                    // "1,234.50".
                    propValue = anInst.GetReal(iColIdx).ToString("N", oEntryNumberFormatInfo);
                }
                else if (retType == AlfaValueType.Boolean)
                {
                    // Booleans are sent as the entry's configured true and false texts.
                    propValue = anInst.GetBool(iColIdx) ? anEntry.BooleanTrueValue : anEntry.BooleanFalseValue;
                }
                else
                {
                    // Every other type is read as a string.
                    propValue = anInst.GetString(iColIdx, true);
                }

                // Both the element name and the value are HTML-encoded, so a value such as "a<b"
                // is sent as "a&lt;b" and cannot break the XML envelope.
                strRecord += $"<{System.Net.WebUtility.HtmlEncode(item.Key)}>{System.Net.WebUtility.HtmlEncode(propValue)}</{System.Net.WebUtility.HtmlEncode(item.Key)}>";
            }
            strRecord += "</record>";
            return strRecord;
        }

        /// <summary>
        /// To Prepare the POST call to SNOW with SOAP XML adding all records in a bulk, irrespective of single record
        /// </summary>
        /// <param name="sSNOWServiceName"></param>
        /// <param name="sRecords"></param>
        /// <param name="filename"></param>
        /// <param name="sPageSetID"></param>
        /// <param name="sNodeName"></param>
        /// <param name="oEncoding"></param>
        /// <param name="iTimeOut"></param>
        /// <param name="oSnowHttpClient"></param>
        public void PrepareSOAPPOST(string sSNOWServiceName, string sRecords, string filename, string sPageSetID, string sNodeName, Encoding oEncoding, int iTimeOut, ServiceNowHttpClient oSnowHttpClient)
        {
            // The page's concatenated records become the body of insertMultiple. A page has no
            // record count limit other than the page size.
            string sSoapTemplate = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n                <SOAP-ENV:Envelope xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\" SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n                  <SOAP-ENV:Body>\r\n                    <insertMultiple xmlns=\"http://www.service-now.com\">{0}</insertMultiple>\r\n                  </SOAP-ENV:Body>\r\n                </SOAP-ENV:Envelope>";
            sSoapTemplate = string.Format(sSoapTemplate, sRecords);

            //Remove invalid XML/SOAP characters
            sSoapTemplate = sSoapTemplate.RemoveInvalidXmlChars();

            try
            {
                // The URL is the service base, "/", the service name and ".do?SOAP". A base that
                // ends in "/" would produce a double slash, which GetValidURL removes.
                var httpWebUrl = _oConfigDetails.ServiceAccessDetails.service + "/" + sSNOWServiceName + ".do?SOAP";
                httpWebUrl = GetValidURL(httpWebUrl);
                FileHelper.WriteLogs(httpWebUrl, _oLogWriter, AlfaLogEntryType.INFO);

                // The request file is written before the send, so it exists even when the call
                // fails.
                FileHelper.WriteStringToFile(sSoapTemplate, filename + "_req.xml");

                HttpResponseMessage responseMessage = oSnowHttpClient.GetHttpResponse(sSNOWServiceName, httpWebUrl, sSoapTemplate, oEncoding);
                // Blocks the worker thread until the body has been read. This body is used on both
                // the success path and the failure path.
                var sResponse = responseMessage.Content.ReadAsStringAsync().Result;

                // Only success responses are parsed. A failure is stored unparsed, wrapped in a
                // message that carries the reason phrase and page ID.
                if (responseMessage.IsSuccessStatusCode)
                {
                    FileHelper.WriteStringToFile(sResponse, filename + "_res.xml");
                    ProcessInsertResponse(sSoapTemplate, sResponse, sPageSetID, sNodeName);
                }
                else
                {
                    string sTempRes = AlfaCore.Tr.Translate("Response status, shows {0}");
                    sResponse = $"Httpclient response failed in PrepareSOAPPOST(...) with {responseMessage.ReasonPhrase} {sResponse} - PageID {sPageSetID}";
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(sTempRes), responseMessage.ReasonPhrase), _oLogWriter, AlfaLogEntryType.WARNING);
                    FileHelper.WriteToLogHelper(sResponse, LogSubjects.General, LogHelperType.Warning);
                    // Failed pages are recorded too, which happens only in verbose mode.
                    PubReqResToObj(sSoapTemplate, sResponse, sPageSetID, sNodeName);
                }
            }
            catch (HttpRequestException hrex)
            {
                FileHelper.WriteLogs(hrex.GetCombinedMessageFromAllExceptions(), _oLogWriter, AlfaLogEntryType.ERROR);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), _oLogWriter, AlfaLogEntryType.ERROR);
            }
        }

        /// <summary>
        /// Executes the report to get the records to export
        /// </summary>
        /// <param name="oAnReport"></param>
        /// <param name="oAdifArguments"></param>
        /// <param name="anEntry"></param>
        /// <returns></returns>
        private AlfaDataSet? ProcessReportToGetRecords(AlfaReport oAnReport, string? sNetChangeField, ADIF_Arguments oAdifArguments, ADIF_ExportEntry anEntry)
        {
            // Returns null on any exception, after logging it.
            AlfaDataSet? oRecordDataSet = null;
            try
            {
                // A copy of the user arguments, so the additions below do not change the caller's
                // arguments.
                NameValueCollection argument = new(oAdifArguments.UserArgs);
                if (!string.IsNullOrWhiteSpace(sNetChangeField))
                {
                    // The last-run time for this scheme comes from CommonUtils.UpdateLastRunTime.
                    // An empty result falls back to SqlDateTime.MinValue, which makes the
                    // net-change filter include every row.
                    string strArgVal = oAdifArguments.GetUserArgsAsString(false);
                    string? sNetChangeTime = CommonUtils.UpdateLastRunTime("ServiceNowExportConfig", anEntry.Scheme.Name, anEntry.Scheme.TechInfo.TechLastUpdate, Cntx.ModelSource, strArgVal);
                    if (string.IsNullOrWhiteSpace(sNetChangeTime))
                        sNetChangeTime = CommonUtils.GetFormattedDateString(SqlDateTime.MinValue.Value);
                    string[]? values = argument.GetValues(sNetChangeField);
                    // A value the user supplied for the net-change field wins. The last-run time
                    // is only added when the field is absent.
                    if (values == null || values.Length == 0)
                        argument.Add(sNetChangeField, sNetChangeTime);
                }

                // Appends the scheme parameters, so the report sees both the user arguments and
                // the renamed NRL parameters.
                argument = UpdateParameters(oAdifArguments, ref argument);

                GeneralQueryExecutor exec = new GeneralQueryExecutor(Cntx.ModelSource);
                // Only Query reports get parameters. Every other report type runs with an empty
                // collection.
                AlfaNameValueCollection? queryParams = AlfaReport.Types.Query == oAnReport.Type ? GetQueryPramsAQL(oAnReport, argument, exec) : new();

                oRecordDataSet = exec.ExecuteQuery(oAnReport.Query, string.Empty, AlfaReference.Empty, AlfaReference.Empty, queryParams, null);
                // Adds the page ID column so that a mapping named NA.PageSetREFSTR resolves to a
                // real column.
                oRecordDataSet.AddColumn("NA.PageSetREFSTR", AlfaValueType.String, false);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs("Error on executing report : " + ex.GetCombinedMessageFromAllExceptions(), _oLogWriter, AlfaLogEntryType.ERROR);
            }
            return oRecordDataSet;
        }

        /// <summary>
        /// To check the report parameters are available in Prepared argument for AQL reports , else throws error
        /// </summary>
        /// <param name="oUserArgument"></param>
        /// <param name="oAlfaQueryParams"></param>
        /// <returns></returns>
        private bool ValidateReportArguments(NameValueCollection oUserArgument, AlfaStrArray oAlfaQueryParams)
        {
            // Returns true when the query has no parameters.
            bool blnValid = true;
            if (oAlfaQueryParams.Count <= 0)
                return blnValid;

            List<string> lstMissedParams = new List<string>();
            for (int i = 0; i < oAlfaQueryParams.Count; i++)
            {
                string[]? sValues = oUserArgument.GetValues(oAlfaQueryParams[i]);
                // A parameter counts as missing when it is absent, has no values, or its first
                // value is "null".
                if (sValues == null || sValues.Length == 0 || string.Equals(sValues[0], sNull, StringComparison.OrdinalIgnoreCase))
                    lstMissedParams.Add(oAlfaQueryParams[i]);
            }

            if (lstMissedParams.Count > 0)
            {
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Missing parameters : {0}", true), string.Join(",", lstMissedParams)), _oLogWriter, AlfaLogEntryType.INFO);
                // A false result makes GetQueryPramsAQL set RemoveEmptyParams on the executor
                // rather than fail.
                blnValid = false;
            }
            return blnValid;
        }

        /// <summary>
        /// To read the environment details specified in config file/DB when the export event is triggered
        /// </summary>
        /// <param name="oSNOWExecInstruct"></param>
        /// <returns></returns>
        private (int iMaxThreadCount, int iPageSize, int iTimeOut) ReadEnvironmentDetails(EntryExecutionInstruction oSNOWExecInstruct)
        {
            // Fallbacks used when the configuration gives no usable value.
            const int MinumumMaxThreads = 8, MinumumPageSize = 100, MinumumTimeout = 60;

            var oSNOWConfig = BriritorServiceNowCommon.GetConfigFromContext(Cntx, "ServiceNowExportConfig", out _, true);
            PrepareCurrentDataTransMapping(oSNOWExecInstruct, oSNOWConfig);
            // With no mapping at all, every setting is returned as zero.
            if (_oConfigDetails == null)
                return (0, 0, 0);

            // Thread counts of -1 or any positive number are kept. A value of 0 or below -1
            // becomes 8, so -5 gives 8 and -1 gives -1.
            int iMaxThreadCount = _oConfigDetails.GenericConnectivity.DefaultMaxThreadCount >= -1 && _oConfigDetails.GenericConnectivity.DefaultMaxThreadCount != 0 ? _oConfigDetails.GenericConnectivity.DefaultMaxThreadCount : MinumumMaxThreads;
            int iPageSize = _oConfigDetails.GenericConnectivity.DefaultPageSize <= 0 ? MinumumPageSize : _oConfigDetails.GenericConnectivity.DefaultPageSize;
            int iTimeOut = _oConfigDetails.GenericConnectivity.DefaultTimeout <= 0 ? MinumumTimeout : _oConfigDetails.GenericConnectivity.DefaultTimeout;

            // Overrides the defaults with the settings of the data connection whose name matches,
            // ignoring case. If several connections match, the last one wins. A default page size
            // of 100 with a connection PageSize of 500 gives 500, while a connection value of 0
            // keeps 100.
            _oConfigDetails.GenericConnectivity.Dataconnections.ForEach(item =>
            {
                if (!string.Equals(oSNOWExecInstruct.DataConnectionName, item.DataConnectionName, StringComparison.OrdinalIgnoreCase))
                    return;

                iMaxThreadCount = item.MaxThreadCount >= -1 && item.MaxThreadCount != 0 ? item.MaxThreadCount : iMaxThreadCount;
                iPageSize = item.PageSize <= 0 ? iPageSize : item.PageSize;
                iTimeOut = item.Timeout <= 0 ? iTimeOut : item.Timeout;
            });
            return (iMaxThreadCount, iPageSize, iTimeOut);
        }

        /// <summary>
        /// To read the mapping for current data transfer, based on the profile/config supplied by Addin
        /// If not avaiable, the first available will be used
        /// </summary>
        /// <param name="oSNOWExecInstruct"></param>
        /// <param name="oSNOWConfig"></param>
        private void PrepareCurrentDataTransMapping(EntryExecutionInstruction oSNOWExecInstruct, ServiceNowExtensionConfig? oSNOWConfig)
        {
            // The first mapping in the configuration is the fallback. It stays null when the
            // configuration has no mappings.
            _oConfigDetails = oSNOWConfig?.DataTransferMappings?.lstDataTransferMapping?.FirstOrDefault()!;

            // A mapping that matches the execution instruction replaces the fallback.
            var requiredConfig = BriritorServiceNowCommon.GetDataTransferMapBasedonExecuteInstruct(oSNOWExecInstruct, oSNOWConfig);
            if (requiredConfig != null)
                _oConfigDetails = requiredConfig;
        }

        /// <summary>
        /// To process the out content received from SNOW, to print the feedback on Insert call
        /// </summary>
        private void ProcessInsertResponse(string sSNOWRequest, string sSNOWResponse, string sPageSetID, string sNodeName)
        {
            XmlDocument outReq = new XmlDocument();
            // The request is parsed only to count its <record> elements, which is the number of
            // rows sent in this page.
            outReq.LoadXml(sSNOWRequest);
            XmlNodeList nodeOutReq = outReq.GetElementsByTagName("record");

            var xmlRes = new XmlDocument();
            xmlRes.LoadXml(sSNOWResponse);
            // Each insertResponse child is counted under the key "table(status)". The table is
            // taken from the last table element seen before the status, so a status that comes
            // before its table gets an empty table name.
            XmlNodeList nodeList = xmlRes.GetElementsByTagName("insertResponse");
            Dictionary<string, int> dictResponseCounter = new Dictionary<string, int>();
            foreach (XmlNode node in nodeList)
            {
                string strTableName = string.Empty;
                foreach (XmlNode node2 in node.ChildNodes)
                {
                    if (string.Equals(node2.Name, "table", StringComparison.OrdinalIgnoreCase))
                        strTableName = node2.InnerText;

                    if (string.Equals(node2.Name, "status", StringComparison.OrdinalIgnoreCase))
                    {
                        string strKey = strTableName + "(" + node2.InnerText + ")";
                        if (dictResponseCounter.ContainsKey(strKey))
                            dictResponseCounter[strKey] += 1;
                        else
                            dictResponseCounter.Add(strKey, 1);
                    }
                }
            }

            // Recorded before the summary is logged, and only in verbose mode.
            PubReqResToObj(sSNOWRequest, sSNOWResponse, sPageSetID, sNodeName);

            string sMessage = "InsertResponse for PageID " + sPageSetID + " : ";
            string sStatus = string.Empty;
            foreach (var item in dictResponseCounter)
            {
                if (!string.IsNullOrWhiteSpace(sStatus))
                    sStatus += ", ";

                // With 100 records sent and statuses s1 and s2 returned 98 and 2 times for table
                // t, the summary reads "98 / 100 [t(s1)], 2 / 100 [t(s2)]".
                sStatus += $"{item.Value} / {nodeOutReq.Count} [{item.Key}]";
            }

            // No status elements at all gives the "No records processed" message.
            if (string.IsNullOrWhiteSpace(sStatus))
                sStatus = ExtensionsTr.Translate("No records processed", true);

            sMessage += sStatus;
            FileHelper.WriteLogs(sMessage, _oLogWriter, AlfaLogEntryType.INFO);
            FileHelper.WriteToLogHelper(sMessage, LogSubjects.General, LogHelperType.Info);
        }


        /// <summary>
        /// To push the request and response to DB
        /// </summary>
        private void PushReqResToDB()
        {
            // Nothing is written when no pairs were collected, as in non-verbose runs.
            if (_lstSnowResDetail == null || _lstSnowResDetail.Count == 0)
                return;

            try
            {
                // One instance is created per collected page. The loop below fills them in list
                // order.
                AlfaInstArray arReqRes = ((AlfaContext)Cntx).CreateInstancesDirect("ALFA_ADIF_SESSION_DETAIL", _lstSnowResDetail.Count);
                int iCounter = 0;

                AlfaSql oAlfaSql = new AlfaSql("ALFA_ADIF_SESSION", "", "");
                // Single quotes in the session ID are doubled inside the SQL literal.
                oAlfaSql.Where = "SESSION_ID = '" + _sADIFSessionID?.Replace("'", "''") + "'";

                AlfaDataSet oAlfaDataSet = Cntx.GetDataSet(oAlfaSql);

                AlfaReference anBelongsTo = AlfaReference.Empty;
                // Without a session row there is no BELONGSTO reference, so nothing is written.
                if (oAlfaDataSet.Count <= 0)
                {
                    FileHelper.WriteToLogHelper("Could not read belongsto info for session " + _sADIFSessionID + " from ALFA_ADIF_SESSION", LogSubjects.General, LogHelperType.Error);
                    return;
                }

                // The first matching session row becomes the owner of every detail row.
                anBelongsTo = oAlfaDataSet[0].Reference;

                _lstSnowResDetail.ForEach(item =>
                {
                    arReqRes[iCounter].PutValue("SESSION_ID", _sADIFSessionID);
                    arReqRes[iCounter].PutValue("DETAIL_ID", item.sPageSetID);
                    arReqRes[iCounter].PutValue("SCHEME_NAME", item.sNodeName);
                    arReqRes[iCounter].PutValue("IN_CONTENT", item.sRequestContent);
                    arReqRes[iCounter].PutValue("OUT_CONTENT", item.sResponseContent);
                    arReqRes[iCounter].PutValue("BELONGSTO", anBelongsTo);
                    iCounter++;
                });

                // All detail rows are inserted in one call.
                Cntx.ModelSource.InsertInstancesIntoDatabase(arReqRes, false);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the export itself has already succeeded by this
                // point.
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromAllExceptions(), LogSubjects.General, LogHelperType.Error);
            }
        }

        /// <summary>
        /// To publish the request and response object to list item
        /// </summary>
        private void PubReqResToObj(string sSNOWRequest, string sSNOWResponse, string sPageSetID, string sNodeName)
        {
            bool blnTestFlag = false;//Please change to true, if we need to publish the request and response to Eventlog, whenever we run the export, for unit testing purpose
            // Only verbose runs collect pairs. With a null log writer, the comparison with false
            // fails and the pair is collected.
            if (_oLogWriter?.IsVerboseMode == false && !blnTestFlag)
                return;

            // Called concurrently from page workers, so List.Add must be serialised.
            lock (_lockme)
            {
                _lstSnowResDetail.Add(new SNOWResponseDetails
                {
                    sRequestContent = sSNOWRequest,
                    sResponseContent = sSNOWResponse,
                    sPageSetID = sPageSetID,
                    sNodeName = sNodeName
                });
            }
        }

        /// <summary>
        /// To Prepare Class and Property Name from the selected column
        /// </summary>
        /// <param name="oSnowExecInstruct"></param>
        /// <param name="iAttributeMapping"></param>
        /// <returns></returns>
        private string GetAlfaClassName(EntryExecutionInstruction oSnowExecInstruct, AttributeMapping iAttributeMapping)
        {
            // Returns the report column name that a field mapping reads from.
            string sBriritorClassName = iAttributeMapping.BriritorClassName;

            string sAlfaPropertyName = iAttributeMapping.BriritorPropertyName;
            string sResultClassName = sBriritorClassName + "." + sAlfaPropertyName;
            // For Query reports the column is the bare property name. The exception is
            // PageSetREFSTR, which keeps its class prefix so that a class named NA yields
            // "NA.PageSetREFSTR".
            if (oSnowExecInstruct.SelectedReport.Type == AlfaReport.Types.Query)
            {
                if (string.Equals(sAlfaPropertyName, "PageSetREFSTR", StringComparison.OrdinalIgnoreCase))
                    return sResultClassName;

                return sAlfaPropertyName;
            }

            // A report property such as "Inc.Short Text" is split at the dots. If a class entry's
            // name or alias is "Inc" and its show name is "Short Text", the result is "Inc." plus
            // that entry's property name. Otherwise the two parts are used as they are, and the
            // last matching entry wins.
            if (!string.IsNullOrWhiteSpace(iAttributeMapping.ReportProperty))
            {
                var lstClassProp = iAttributeMapping.ReportProperty.Split('.').ToList();
                sResultClassName = lstClassProp[0] + "." + lstClassProp[1];

                oSnowExecInstruct.AlfaClasslst.AlfaClassInfo.ForEach(item =>
                {
                    if (string.Equals(item.ClassName, lstClassProp[0], StringComparison.OrdinalIgnoreCase)
                        || string.Equals(item.ClassAliasName, lstClassProp[0], StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.Equals(item.PropertyShowName, lstClassProp[1], StringComparison.OrdinalIgnoreCase))
                        {
                            sResultClassName = lstClassProp[0] + "." + item.PropertyName;
                        }
                    }
                });

                return sResultClassName;
            }

            // Otherwise, a class entry with an alias, whose class and property both match, changes
            // the prefix to the alias. For example, class C with alias A and property P gives
            // "A.P".
            oSnowExecInstruct.AlfaClasslst.AlfaClassInfo.ForEach(item =>
            {
                if (string.IsNullOrWhiteSpace(item.ClassAliasName))//To support different property name for same class
                    return;

                if (string.Equals(item.ClassName, sBriritorClassName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(item.PropertyName, sAlfaPropertyName, StringComparison.OrdinalIgnoreCase))
                {
                    sResultClassName = item.ClassAliasName + "." + sAlfaPropertyName;
                }
            });
            return sResultClassName;
        }

        /// <summary>
        /// To Eliminate Double forward slashes in URL, as suggested by SNOW Zurich
        /// </summary>
        /// <param name="sInput"></param>
        /// <returns></returns>
        private string GetValidURL(string sInput)
        {
            // Throws for an invalid or relative URL, which the caller's catch logs.
            var uri = new Uri(sInput);
            string path = uri.AbsolutePath;
            // Only the path changes, so the "//" after the scheme stays. "/a//b.do" becomes
            // "/a/b.do", and "///" becomes "//". The query is kept and any fragment is dropped.
            path = path.Replace("//", "/");
            return uri.Scheme + "://" + uri.Authority + path + uri.Query;
        }


        /// <summary>
        ///To prepare and update the parameter collection, only while the report execution, as per the export Scheme parameters
        ///So that SNOW need not to send the entire collection, to utilize the report caching mechanism
        /// </summary>
        /// <param name="oAdifArguments"></param>
        /// <param name="oUserArgument"></param>
        /// <returns></returns>
        private NameValueCollection UpdateParameters(ADIF_Arguments oAdifArguments, ref NameValueCollection oUserArgument)
        {
            //Only valid for report execution with NRL
            if (_process == null || _process.BaseScheme.Parameters == null)
                return oUserArgument;

            string argStr = oAdifArguments.GetUserArgsAsString(false);
            if (string.IsNullOrWhiteSpace(argStr))
                return oUserArgument;

            // The argument string is split on commas, and each piece is expected in the form
            // "name=value".
            var lstUsrArgs = argStr.Split(',').ToList();

            NameValueCollection argument = oUserArgument;

            _process.BaseScheme.Parameters.ForEach(item =>
            {
                // The piece is matched by prefix, ignoring case. The first argument whose text
                // begins with the parameter name is used.
                string sTempArg = lstUsrArgs.Find(s => s.StartsWith(item.Name, StringComparison.OrdinalIgnoreCase))!;
                if (string.IsNullOrWhiteSpace(sTempArg))
                    return;

                // The value is the text after the first "=". Any text after a second "=" is
                // dropped.
                string sArgVal = sTempArg.Split('=')[1];

                // "@From" becomes ":From" and "@:From" becomes ":From". Names without "@" are kept
                // as they are.
                string sArgKey = item.Name;//Initialize the parameter name as NRL inputs
                if (sArgKey.StartsWith("@"))
                {
                    sArgKey = sArgKey.Substring(1);
                    if (!sArgKey.StartsWith(":"))
                        sArgKey = ":" + sArgKey;
                }

                // NameValueCollection.Add appends, so a key that is already present gets a second
                // value. GetQueryPramsAQL reads only the first value.
                argument.Add(sArgKey, sArgVal);
            });

            // This is the same collection instance that was passed in, now with the additions.
            return oUserArgument;
        }

        /// <summary>
        /// To get the query Params for AQL reports
        /// </summary>
        /// <param name="oAnReport"></param>
        /// <param name="oUserArgument"></param>
        /// <param name="exec"></param>
        /// <returns></returns>
        private AlfaNameValueCollection GetQueryPramsAQL(AlfaReport oAnReport, NameValueCollection? oUserArgument, GeneralQueryExecutor exec)
        {
            AlfaNameValueCollection collection = new AlfaNameValueCollection();
            // The query's parameter names are used only for the completeness check. Which values
            // are passed depends on the argument keys.
            AlfaSqlQuery sqlQuery = oAnReport.CreateQuery(Cntx.ModelSource);
            AlfaStrArray paramNames = new AlfaStrArray();
            sqlQuery.GetParameterNames(paramNames);
            if (!ValidateReportArguments(oUserArgument, paramNames))
                exec.RemoveEmptyParams = true;

            // Only arguments whose key starts with ":" become query parameters.
            for (int i = 0; i < oUserArgument.Count; i++)
            {
                string? sKey = oUserArgument.GetKey(i);
                if (sKey.StartsWith(":"))
                {
                    // Only the first value of a key is used.
                    var sValue = oUserArgument.GetValues(i)?[0];
                    // A "null" value leaves the parameter out. Other values are quoted with inner
                    // quotes doubled, so a'b becomes 'a''b'.
                    if (!string.Equals(sValue, sNull, StringComparison.OrdinalIgnoreCase))
                        collection.Add(sKey, "'" + sValue?.Replace("'", "''") + "'");
                }
            }

            return collection;
        }

        /// <summary>
        /// To check the ServiceNow report structure is updated or not after 
        /// the ADIF-scheme added/updated date
        /// </summary>
        /// <param name="oSNOWExecInstruct"></param>
        /// <returns></returns>
        private bool CheckStructureUpdates(EntryExecutionInstruction oSNOWExecInstruct, ServiceNowHttpClient? oSnowClient)
        {
            // False means "no change detected", so the export continues when the check cannot run.
            bool bRet = false;

            if (oSNOWExecInstruct == null || oSnowClient == null)
                return bRet;

            ServiceNowExportDetailsFetch oSNOWDetailsFetch = new(oSnowClient);
            // A token error skips the check instead of failing the export.
            string oathErr = oSnowClient.GetServiceNowOathToken();
            if (!string.IsNullOrWhiteSpace(oathErr))
            {
                FileHelper.WriteToLogHelper("CheckStructureUpdates not performed, due to OAuth Error "+oathErr, LogSubjects.General, LogHelperType.Warning);
                return bRet;
            }

            List<string> lsWSFields = oSNOWDetailsFetch.FetchWSColumns(_oConfigDetails?.ServiceAccessDetails, oSNOWExecInstruct?.EntryWebServiceInfo?.WebServiceID, true);
            // Every attribute is checked, including those without a column mapping. A single
            // missing field is enough to report a change.
            oSNOWExecInstruct?.EntrylstAttributes?.EntryAttributesDetail.ForEach(item =>
            {
                if (!lsWSFields.Contains(item.WSFieldName))
                        bRet = true;
            });
            return bRet;
        }
    }
}
