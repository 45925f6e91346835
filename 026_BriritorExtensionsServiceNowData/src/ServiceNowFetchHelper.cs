/*
 * Fetches ServiceNow database views as CSV through an HTTP client and writes them as files for an
 * import scheme. It also reads column metadata into a name, type and length for each column. The
 * base class holds the config, target directory and import scheme, and keeps a list of every file
 * it writes so CleanupTempFiles can delete them. The derived class adds the HTTP calls: a schema
 * call that asks for one record, and a data call that asks for a record count and, for delta
 * loads, adds a query. GetDatabaseViews looks up the view with GetRootNode before fetching, so
 * ImportScheme must be set first. HTTP and transport failures inside the call methods are logged
 * and give an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading;
using System.Xml;
using System.IO;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    public class ServiceNowAPIFetch
    {
        /// <summary>
        /// Mapping config read by ReadColDetail. It is null after the parameterless constructor,
        /// which ReadColDetail tolerates through null-conditional access and then skips type
        /// mapping.
        /// </summary>
        private ServiceNowExtensionConfig _oServiceNowExtConfig;
        /// <summary>
        /// Joined to file names by plain concatenation, so it must end with a path separator for
        /// files to land inside the directory.
        /// </summary>
        private string _DirPath = string.Empty;
        /// <summary>
        /// Full path of each file saved by SaveContentFiles or SaveContentToFileFromStream;
        /// CleanupTempFiles deletes these.
        /// </summary>
        private List<string> _lstSchemeFilesCreated = new();

        public List<string> _lstColumnNames = new();
        /// <summary>
        /// Used by the derived class's HTTP calls and set by its constructors.
        /// </summary>
        public ServiceNowHttpClient _snowHttpClient;
        private ADIF_ImportScheme _ImportScheme;

        private int _iDefaultTimeout;
        private int _iDefaultRecordCount;
        private int _iDefaultPageSize;
        public ADIF_LogWriter _LogWriter { get; set; }
        public ADIF_ImportScheme ImportScheme
        {
            get { return _ImportScheme; }
            set { _ImportScheme = value; }
        }
        public int iDefaultTimeout
        {
            get { return _iDefaultTimeout; }
            set { _iDefaultTimeout = value; }
        }
        // Default Record Count
        public int iDefaultRecordCount
        {
            get { return _iDefaultRecordCount; }
            set { _iDefaultRecordCount = value; }
        }
        // Default Page Size
        public int iDefaultPageSize
        {
            get { return _iDefaultPageSize; }
            set { _iDefaultPageSize = value; }
        }
        public int iDefaultMaxThreadCount { get; set; }
        public int _iServiceCallCount { get; set; }
        public bool bCreateSplitFiles;
        public string _sErrorMessage { get; set; } = string.Empty;
        /// <summary>
        /// When non-empty, it is appended as the sysparm_query of a data call so only matching
        /// records are fetched.
        /// </summary>
        public string sNetChangeDate = string.Empty;
        /// <summary>
        /// -1 means no count has been set; GetDatabaseViews only writes it to the debug log.
        /// </summary>
        public int lSNOWRecordCount = -1;//total records in snow

        /// <summary>
        /// Writes files to sDir, so CleanupTempFiles deletes nothing unless sDir equals the web
        /// runtime directory.
        /// </summary>
        public ServiceNowAPIFetch(ServiceNowExtensionConfig extCnfg, ADIF_LogWriter oLogWriter, string sDir)
        {
            _oServiceNowExtConfig = extCnfg;
            _LogWriter = oLogWriter;
            _DirPath = sDir;
            _iServiceCallCount = 0;
            _sErrorMessage = string.Empty;
        }
        /// <summary>
        /// Uses the web runtime directory, which is the case in which CleanupTempFiles removes the
        /// files written.
        /// </summary>
        public ServiceNowAPIFetch(ServiceNowExtensionConfig extCnfg)
        {
            _oServiceNowExtConfig = extCnfg;
            _DirPath = AlfaRunTimeEnv.WebRuntimePhysDir;
            _sErrorMessage = string.Empty;
            _iServiceCallCount = 0;
        }
        /// <summary>
        /// Leaves config, log writer and client unset, and the directory empty, so saved paths are
        /// just file name and extension.
        /// </summary>
        public ServiceNowAPIFetch()
        {

        }

        /// <summary>
        /// With _DirPath "out/", filename "inc" and ext "csv", an iFileCount of -1 gives
        /// "out/inc.csv" and 2 gives "out/inc.2.csv". The path is recorded for cleanup after
        /// saving.
        /// </summary>
        protected void SaveContentToFileFromStream(Stream oInputStream, string filename, int iFileCount, string ext)
        {
            String sFilePath = _DirPath + filename + "." + ext;
            if (iFileCount != -1)
            {
                sFilePath = $"{_DirPath}{filename}.{iFileCount}.{ext}";
            }
            FileHelper.SaveFileStream(sFilePath, oInputStream);
            _lstSchemeFilesCreated.Add(sFilePath);
        }
        /// <summary>
        /// Returns null when the schema content is null or whitespace, so callers must check the
        /// result; otherwise it wraps the connection name with the entry data.
        /// </summary>
        public ServiceNowSchemeInfo CreateSchemeEntry(ServiceNowDataConnection oDataCon, String sEntryFile
                                                                              , String sEntryName, String sSchemaContent)
        {
            ServiceNowSchemeInfo snowSchemeInfo = null;

            if (!string.IsNullOrWhiteSpace(sSchemaContent))
            {
                snowSchemeInfo = new ServiceNowSchemeInfo(oDataCon.DataConnectionName, sEntryFile, sEntryName, sSchemaContent);
            }
            return snowSchemeInfo;
        }
        /// <summary>
        /// Accepts only the "list" report type, case-insensitively. For any other type it replaces
        /// sMsg with a formatted error and returns false. A blank type is shown using the incoming
        /// sMsg or, failing that, a translated "not found".
        /// </summary>
        public bool ValidateReportForCreatingScheme(string sType, ref string sMsg)
        {
            if (string.Equals(sType, "list", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(sType))
            {
                if (!string.IsNullOrWhiteSpace(sMsg))
                {
                    sType = sMsg;
                }
                else
                {
                    sType = ExtensionsTr.Translate("not found", true);
                }
            }
            // The third argument is a literal "{0}", leaving a placeholder in the message for a
            // later string.Format.
            sMsg = string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_CREATE_ERROR), ServiceNowFetchType.Report.ToString() + " type"
                                                              , sType
                                                              , "{0}");

            return false;
        }

        /// <summary>
        /// Writes text to _DirPath + filename + "." + ext and records the path for
        /// CleanupTempFiles.
        /// </summary>
        public void SaveContentFiles(string sFileContent, string filename, string ext)
        {
            String sFilePath = _DirPath + filename + "." + ext;
            FileHelper.WriteStringToFile(sFileContent, sFilePath);
            _lstSchemeFilesCreated.Add(sFilePath);
        }

        // Read Root Node from the Import Scheme and Convert to Virutal Table
        public Tuple<string, string, bool, List<string>> GetRootNode(string sKeyName)
        {
            // Scans scheme items in order. An XML import set contributes its first entry's table,
            // attributes and execution instructions, and an import entry contributes its own. The
            // display name taken from the execution instructions is compared case-insensitively
            // with sKeyName, and the first match fills the virtual table name and column list and
            // stops the scan. Without a match, Item2 and Item4 stay empty, though Item1 and Item3
            // keep values from the last item scanned.
            string sVirtualTableName = string.Empty;
            string sInputFile = string.Empty;
            string sFileName = string.Empty;
            string sDisplayName = string.Empty;
            bool bIsActive = false;
            List<string> lstTablecols = [];
            ADIF_AttributeArray oAttributeArray = [];

            for (int i = 0; i < _ImportScheme.Items.Count; i++)
            {
                if (_ImportScheme.Items[i] is ADIF_XmlImportSet oXMLSet)
                {
                    sFileName = Path.GetFileNameWithoutExtension(oXMLSet.ImportFile);
                    sVirtualTableName = oXMLSet.Entries[0].ImportTable;//Virtual table Name
                    oAttributeArray = oXMLSet.Entries[0].Attributes;//first level entries for virtual table
                    sDisplayName = oXMLSet.Entries[0].ExecutionInstructions;//ConnectionName (Entryname)
                    bIsActive = oXMLSet.IsActive;
                }

                if (_ImportScheme.Items[i] is ADIF_ImportEntry oCSVSet)
                {
                    sFileName = Path.GetFileNameWithoutExtension(oCSVSet.ImportTable);
                    sVirtualTableName = oCSVSet.ImportTable;//Virtual table Name
                    sDisplayName = oCSVSet.ExecutionInstructions;//ConnectionName (Entryname)
                    bIsActive = oCSVSet.IsActive;
                    oAttributeArray = oCSVSet.Attributes;//first level entries for virtual table
                }

                sDisplayName = BriritorServiceNowCommon.GetDisplayNameFromExecInst(sDisplayName);

                // For example, the key "Incidents (Prod)" built by GetDatabaseViews must equal the
                // display name extracted here.
                if (string.Equals(sKeyName, sDisplayName, StringComparison.OrdinalIgnoreCase))
                {
                    sInputFile = sVirtualTableName;

                    for (int iAttrCount = 0; iAttrCount < oAttributeArray.Count; iAttrCount++)
                    {
                        lstTablecols.Add(oAttributeArray[iAttrCount].Column);
                    }
                    break;
                }
            }
            return Tuple.Create(sFileName, sInputFile, bIsActive, lstTablecols);
        }

        /// <summary>
        /// Returns no columns when the node or its attributes are missing. When choice_list is true
        /// and display values are requested, a node named "state" gives "state_IV", typed by
        /// mapping, and "state_DV", read as string. Otherwise it gives one column with the plain
        /// name.
        /// </summary>
        public List<ColumnDetail> GetColmnInfo(XmlNode xn, bool bIncludeDisplayValue)
        {
            List<ColumnDetail> lstColumns = new List<ColumnDetail>();

            if (xn?.Attributes == null)
            {
                return lstColumns;
            }

            bool bChoiceList = Convert.ToBoolean(xn.Attributes["choice_list"].Value) && bIncludeDisplayValue;
            ColumnDetail ivCol = ReadColDetail(xn, true);

            if (ivCol == null)
            {
                return lstColumns;
            }

            if (bChoiceList)
            {
                ivCol.ColName += "_IV";
                lstColumns.Add(ivCol);

                ColumnDetail dvCol = ReadColDetail(xn, false);
                dvCol.ColName += "_DV";
                lstColumns.Add(dvCol);
            }
            else
            {
                lstColumns.Add(ivCol);
            }

            return lstColumns;
        }

        /// <summary>
        /// Deletes only when files were written under the web runtime directory; for any other
        /// directory the files are kept.
        /// </summary>
        public void CleanupTempFiles()
        {
            if (string.Equals(_DirPath, AlfaRunTimeEnv.WebRuntimePhysDir, StringComparison.OrdinalIgnoreCase) && _lstSchemeFilesCreated.Count > 0)
            {
                _lstSchemeFilesCreated.ForEach(item => System.IO.File.Delete(item));
            }
        }

        /// <summary>
        /// Takes the inner text of the XML's first child and appends " - {0}.  " for the caller to
        /// format. Non-XML input makes LoadXml throw XmlException.
        /// </summary>
        public string GetErrorMessage(string sSchemaContent)
        {
            XmlDocument oXmlDoc = new XmlDocument();
            oXmlDoc.LoadXml(sSchemaContent);
            return oXmlDoc.FirstChild.InnerText + " - {0}.  ";
        }

        //reads the structure of Column, Data type, max lenght and ready for parsing it on demo point.
        private ColumnDetail ReadColDetail(XmlNode xn, bool bReadIV)
        {
            // A null node yields an empty column of length 0 rather than null.
            if (xn == null || xn.Attributes == null)
            {
                return new ColumnDetail(string.Empty, string.Empty, 0);
            }

            string sColumnName = xn.Attributes["name"].Value;
            string sDataType = string.Empty;
            string sMaxLenStr = string.Empty;

            // The type starts as the ServiceNow internal_type. With UnknownServiceNowTypeAsString
            // set it becomes "string", which a matching mapping below still replaces.
            List<SNOWDataType> lstDataTypeMapping = _oServiceNowExtConfig?.DataTypeMappings?.DataType;
            sDataType = xn.Attributes["internal_type"].Value;

            if (_oServiceNowExtConfig?.DataTypeMappings?.UnknownServiceNowTypeAsString == true)
            {
                sDataType = ADIFXML_DataType.String.ToString().ToLower();
            }

            sMaxLenStr = xn.Attributes["max_length"].Value;
            // A blank max_length becomes 0; any other text must parse as an integer.
            int iMaxlen = string.IsNullOrWhiteSpace(sMaxLenStr) ? 0 : Convert.ToInt32(sMaxLenStr);

            // Without mappings, the unmapped type is returned as is.
            if (lstDataTypeMapping == null || lstDataTypeMapping.Count <= 0)
            {
                return new ColumnDetail(sColumnName, sDataType, iMaxlen);
            }

            // The lookup uses the original internal_type, not sDataType, so the string override
            // above does not affect matching.
            SNOWDataType oSnowDataType = lstDataTypeMapping.FirstOrDefault(item =>
                                                  string.Equals(xn.Attributes["internal_type"].Value, item.ServiceNowDataType, StringComparison.OrdinalIgnoreCase));

            if (oSnowDataType == null)
            {
                return new ColumnDetail(sColumnName, sDataType, iMaxlen);
            }

            // Value columns take the mapped ADIF type, while display-value columns are always
            // string. Enum.Parse is case-insensitive and throws if the mapped name is not an
            // ADIFXML_DataType member.
            sDataType = bReadIV ? oSnowDataType.ADIFDataType?.ToLower() : ADIFXML_DataType.String.ToString().ToLower();
            ADIFXML_DataType oADIFDataType = (ADIFXML_DataType)Enum.Parse(typeof(ADIFXML_DataType), sDataType, true);
            // Fixed-size types drop the length: an integer column with max_length 40 ends with 0,
            // while a string column with 100 keeps 100.
            if (oADIFDataType == ADIFXML_DataType.Integer ||
                oADIFDataType == ADIFXML_DataType.Real ||
                oADIFDataType == ADIFXML_DataType.Boolean ||
                oADIFDataType == ADIFXML_DataType.Date ||
                oADIFDataType == ADIFXML_DataType.DateTime ||
                oADIFDataType == ADIFXML_DataType.Decimal ||
                oADIFDataType == ADIFXML_DataType.Float)
            {
                sMaxLenStr = string.Empty;
            }
            iMaxlen = string.IsNullOrWhiteSpace(sMaxLenStr) ? 0 : Convert.ToInt32(sMaxLenStr);
            return new ColumnDetail(sColumnName, sDataType, iMaxlen);
        }
    }

    /// <summary>
    /// Adds the HTTP calls for database views on top of the base file and scheme handling.
    /// </summary>
    public class ServiceNowDatabaseViewFetch : ServiceNowAPIFetch
    {
        public ServiceNowDatabaseViewFetch(ServiceNowExtensionConfig extCnfg, ADIF_LogWriter oLogWriter, string sDir, ServiceNowHttpClient anSnowHttpClient) : base(extCnfg, oLogWriter, sDir)
        {
            _snowHttpClient = anSnowHttpClient;
        }
        public ServiceNowDatabaseViewFetch(ServiceNowExtensionConfig extCnfg, ServiceNowHttpClient anSnowHttpClient) : base(extCnfg)
        {
            _snowHttpClient = anSnowHttpClient;
        }
        /// <summary>
        /// Fetches one record to get the header, saves it as sDatabaseViewName.csv under the
        /// directory, and returns the content, which is empty if the call failed.
        /// </summary>
        public string CreateDatabaseViewSchema(string sDatabaseViewID, string sDatabaseViewName)
        {
            string sFileContent = MakeDatabaseViewSchema(sDatabaseViewID, false);
            SaveContentFiles(sFileContent, sDatabaseViewName, "csv");
            return sFileContent;
        }

        public void GetDatabaseViews(ServiceNowDataConnection oDataConnection, EntryInfo DatabaseViewItem)
        {
            if (oDataConnection == null)
            {
                return;
            }

            // A view named "Incidents" on connection "Prod" gives "Incidents (Prod)", which must
            // match a display name in the import scheme.
            string sKeyName = string.Format("{0} ({1})", DatabaseViewItem.Name, oDataConnection.DataConnectionName);
            Tuple<string, string, bool, List<string>> tupleCompoundKeyandTable = GetRootNode(sKeyName);

            //To make the connection name will be always the Key/compound key/virtual table name.
            var sKeyandTable = tupleCompoundKeyandTable.Item1;
            var sVirtualTableName = tupleCompoundKeyandTable.Item2;

            // Item2 is empty whenever GetRootNode found no match, so this logs the missing entry
            // and stops.
            if (string.IsNullOrWhiteSpace(sKeyandTable) || string.IsNullOrWhiteSpace(sVirtualTableName))
            {
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_READINFO_NOENTRY), DatabaseViewItem.Name, oDataConnection.DataConnectionName), _LogWriter, AlfaLogEntryType.ERROR);
                return;
            }

            // An entry that is found but inactive is logged and not fetched.
            if (tupleCompoundKeyandTable.Item3 == false)
            {
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_READINFO_INACTIVE), DatabaseViewItem.Name, oDataConnection.DataConnectionName), _LogWriter, AlfaLogEntryType.ERROR);
                return;
            }
            FileHelper.WriteToLogHelper(string.Format(ExtensionsTr.Translate("Number of records {0} {1} - Available : {2} & Received : {3}", true), new object[] { DatabaseViewItem.ID, oDataConnection.DataConnectionName, lSNOWRecordCount, oDataConnection.MaxRecordCount }), LogSubjects.Debug | LogSubjects.REST, LogHelperType.Info);
            // A non-positive MaxRecordCount falls back to iDefaultRecordCount inside the call.
            string sFileContent = MakeDatabaseViewCall(DatabaseViewItem.ID, oDataConnection.MaxRecordCount, oDataConnection.Timeout, false);


            // The header is rewritten before saving under the scheme's file name, so the file
            // matches the entry GetRootNode found.
            sFileContent = BriritorServiceNowCommon.UpdateCSVHeaderLine(sFileContent, string.Empty);
            SaveContentFiles(sFileContent, sKeyandTable, "csv");
        }

        private string MakeDatabaseViewCall(string DatabaseViewid, int maxrecordcount, int timeout, bool retryauth)
        {
            string response = string.Empty;

            // Id "incident_view" with maxrecordcount 0 and iDefaultRecordCount 500 gives
            // "incident_view.do?CSV&sysparm_record_count=500".
            string DatabaseViewURI = DatabaseViewid + ".do?CSV&sysparm_record_count=";

            maxrecordcount = maxrecordcount <= 0 ? iDefaultRecordCount : maxrecordcount;
            timeout = timeout <= 0 ? iDefaultTimeout : timeout;
            DatabaseViewURI += maxrecordcount.ToString();
            if (!string.IsNullOrWhiteSpace(sNetChangeDate)) //DeltaDownLoad
            {
                DatabaseViewURI += "&sysparm_query=" + sNetChangeDate;
            }

            try
            {
                // A 401 on the first attempt refreshes the token through GetServiceNowOathToken
                // and repeats the call once with retryauth true. A second 401 falls through to the
                // error branch.
                HttpResponseMessage restResponse = _snowHttpClient.GetHttpResponse(DatabaseViewURI, true, false);
                if (restResponse.StatusCode == HttpStatusCode.Unauthorized && retryauth == false)
                { _snowHttpClient.GetServiceNowOathToken(); return MakeDatabaseViewCall(DatabaseViewid, maxrecordcount, timeout, true); }
                // Check the http response code.
                if (restResponse.IsSuccessStatusCode == true)
                {
                    // .Result blocks the calling thread until the body is read.
                    response = restResponse.Content.ReadAsStringAsync().Result;
                }
                else
                {
                    // Non-success responses are logged with body and reason phrase, and the method
                    // returns an empty string.
                    string sHttpResponseError = restResponse.Content.ReadAsStringAsync().Result + " Reason : " + restResponse.ReasonPhrase;
                    FileHelper.WriteToLogHelper(string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWCLIENTERROR_HTTPRESPONSEMSG), sHttpResponseError), LogSubjects.Debug | LogSubjects.REST, LogHelperType.Info);
                }
            }
            catch (Exception e)
            {
                // An authentication failure anywhere in the exception chain sets _sErrorMessage
                // for the caller and also goes to the log writer. Every exception is then logged
                // and swallowed.
                if (e.HasInnerExceptionOfType(typeof(AuthenticationException)))
                {
                    _sErrorMessage = BriritorServiceNowConstants.SNOWCLIENTERROR_CERTIFICATERROR;
                    FileHelper.WriteLogs(_sErrorMessage, _LogWriter, AlfaLogEntryType.ERROR);
                }

                FileHelper.WriteToLogHelper("Response from SNOW Server error : " + e.GetCombinedMessageFromAllExceptions(), LogSubjects.Debug | LogSubjects.REST, LogHelperType.Error);
            }

            FileHelper.WriteToLogHelper("Response from SNOW Server : " + response, LogSubjects.Debug | LogSubjects.REST, LogHelperType.Error);
            return response;
        }

        private string MakeDatabaseViewSchema(string DatabaseViewid, bool retryauth)
        {
            string response = string.Empty;
            // Asks for a single record, so the CSV carries the header line with at most one data
            // row.
            string DatabaseViewURI = DatabaseViewid + ".do?CSV&sysparm_record_count=1";

            try
            {
                HttpResponseMessage restResponse = _snowHttpClient.GetHttpResponse(DatabaseViewURI, true, false);
                // The same single retry on 401 as in the data call.
                if (restResponse.StatusCode == HttpStatusCode.Unauthorized && retryauth == false)
                { _snowHttpClient.GetServiceNowOathToken(); return MakeDatabaseViewSchema(DatabaseViewid, true); }
                // Check the http response code.
                if (restResponse.IsSuccessStatusCode == true)
                {
                    response = restResponse.Content.ReadAsStringAsync().Result;
                    // The header is rewritten here, so CreateDatabaseViewSchema saves it without
                    // further changes.
                    response = BriritorServiceNowCommon.UpdateCSVHeaderLine(response, string.Empty);
                }
                else
                {
                    string sHttpResponseError = restResponse.Content.ReadAsStringAsync().Result + " Reason : " + restResponse.ReasonPhrase;
                    FileHelper.WriteToLogHelper(string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWCLIENTERROR_HTTPRESPONSEMSG), sHttpResponseError), LogSubjects.Debug | LogSubjects.REST, LogHelperType.Info);
                }
            }
            catch (Exception e)
            {
                if (e.HasInnerExceptionOfType(typeof(AuthenticationException)))
                {
                    _sErrorMessage = BriritorServiceNowConstants.SNOWCLIENTERROR_CERTIFICATERROR;
                    FileHelper.WriteLogs(_sErrorMessage, _LogWriter, AlfaLogEntryType.ERROR);

                }

                FileHelper.WriteToLogHelper("Response from SNOW Server error : " + e.GetCombinedMessageFromAllExceptions(), LogSubjects.Debug | LogSubjects.REST, LogHelperType.Error);
            }

            FileHelper.WriteToLogHelper("Response from SNOW Server : " + response, LogSubjects.Debug | LogSubjects.REST, LogHelperType.Error);
            return response;
        }
    }
}
