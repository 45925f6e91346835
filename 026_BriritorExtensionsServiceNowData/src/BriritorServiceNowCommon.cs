/*
 * Holds the shared constants, translated messages and helpers for moving data between Briritor and
 * ServiceNow. A configuration is read from a named XML object in the context, has server variables
 * optionally applied, and is deserialized; proxy settings are then resolved for each service, and
 * the API path and service URL are normalized only when server variables were applied. Execution
 * instructions are flattened to XML by SerializeExecutionInstruction and rebuilt by
 * DeSerializeExecutionInstruction, so the two must stay symmetric. Other helpers build net-change
 * query strings, prefix CSV headers, pre-select grid rows and draw legends, and two small types
 * map OAuth JSON and data type XML.
 */
namespace Briritor.Extensions.ServiceNowDataGetter
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;

    using QuanoLix;
    using AlfaCore;
    using PrideRen;

    using Briritor.Extensions.Helpers;
    using Newtonsoft.Json;

    using static Briritor.Extensions.ServiceNowDataGetter.BriritorServiceNowConstants;

    /// <summary>
    /// Constants use `using static` at the top of the file, so the helpers below refer to them
    /// without a class prefix.
    /// </summary>
    public static class BriritorServiceNowConstants
    {
        /// <summary>
        /// Names of the XML objects that GetConfigFromContext looks up through
        /// CommonUtils.GetXmlObject.
        /// </summary>
        public const string SERVICENOWCONFIG_IMPORT_XML       = "ServiceNowImportConfig";
        public const string SERVICENOWCONFIG_EXPORT_XML       = "ServiceNowExportConfig";
        public const string SNOW_JSONEXT                      = "json";
        public const string SNOW_CSVEXT                       = "csv";
        public const string SNOW_XMLEXT                       = "xml";
        public const string SNOW_HEADERTEXT_AUTHORIZATION     = "Authorization";
        public const string SNOW_HEADERTEXT_BEARER            = "Bearer ";
        public const string SNOW_HEADERTEXT_APPLICATIONJSON   = "application/json";
        public const string SNOW_HEADERTEXT_APPLICATIONXML    = "application/xml";
        public const string SNOW_REPORTINFOTABLE              = "sys_report/";
        public const string SNOW_REPORTNODENAME_TYPE          = "type";
        public const string SNOW_REPORTNODEVALUE_LIST         = "list";
        public const string SNOW_NODATACONNECTIONNAME         = "NoDataConnectionName";
        public const int    SNOW_DEFAULTPAGESIZE              = 100;
        public const int    SNOW_DEFAULTRECORDCOUNT           = 1000;
        public const int    SNOW_DEFAULTTIMEOUT               = 60;
        /// <summary>
        /// With an entry "Inc" and a connection "Prod", GetDisplaySchemeName produces "Inc (Prod)".
        /// </summary>
        public const string SNOW_SCHEMEENTRYDISPLAYFORMAT     = "{0} ({1})";            // Connection Entry (Connection Name)
        /// <summary>
        /// Reverses the display format: on "Inc (Prod)" the lazy groups capture "Inc " (the
        /// trailing space is kept) and "Prod".
        /// </summary>
        public const string SNOW_SCHEMEENTRYDISPLAYFORMAT_PATTERN = @"(.*?)\((.*?)\)";
        public const string SNOW_TABLEERROR                   = "error";
        public const string SNOW_NODE_COUNT                   = "count";
        /// <summary>
        /// The same word as SNOW_TABLEERROR, wrapped as an XML start tag.
        /// </summary>
        public const string SNOW_TABLEERROR_NODE              = "<error>";
        public const string SNOW_DELIMITER_COMMA              = ",";
        public const int SNOW_BRIRITOR_MAXSTRING_LENGTH        = 2000;
        /// <summary>
        /// Upper limit for a thread count, kept next to the string length limit for Briritor
        /// values.
        /// </summary>
        public const int SNOW_BRIRITOR_MAXTHREADCOUNT          = 8;
        /// <summary>
        /// Suffix pair used to tell an internal value from a display value. It sits beside the XML
        /// element names "value" and "display_value".
        /// </summary>
        public const string SNOW_INTERNALVALUE                = "_IV";
        public const string SNOW_DISPLAYVALUE                 = "_DV";
        public const string SNOW_XMLELEMENT_DISPLAY_VALUE     = "display_value";
        public const string SNOW_XMLELEMENT_VALUE             = "value";
        public const string SNOW_APIPATCHSYSDICTQUERY         = @"sys_dictionary?sysparm_query=GOTOname=";
        public const string SNOW_NODERESULT                   = "result";
        public const string SNOW_NODENAME                     = "name";
        public const string SNOW_MESSAGECONTROL               = "htmProcessingMessage";
        public const string SNOW_PAGEID                       = "DETAIL_ID";
        public const string SNOW_NOTAPPLICABLE                = "NA";
        /// <summary>
        /// A comma followed by a newline, so that joined column lists show one item per line.
        /// </summary>
        public const string SNOW_MULTICOLSEPERATOR            = ",\n";
        public const string SNOW_NONE                         = "None";
        /// <summary>
        /// Property names given as strings and matched against class properties by name, so
        /// renaming those properties breaks any lookup that uses these values.
        /// </summary>
        public const string SNOW_CLASSPROPERTY_RUNDATACONNECTIONS = "RunDataConnections";
        public const string SNOW_CLASSPROPERTY_CREATESCHEMAS      = "CreateSchemas";
        public const string SNOW_CLASSPROPERTY_COLUMNTRIMSELECTION  = "ColumnTrimSelection";
        public const string SNOW_CLASSPROPERTY_NETCHANGECOLUMNS = "NetChangeColumns";
        public const string SNOW_ENUM_SERVICENOWCOLUMNSELECTION = "ServiceNowColumnSelection";
        public const string SNOW_ENUM_BRIRITORREPORTDISPLAYOPTION = "BriritorReportPropertiesDisplayOptions";
        /// <summary>
        /// Sort options for report display. DeSerializeExecutionInstruction falls back to value 2
        /// when no option is stored.
        /// </summary>
        public const int    SNOW_ENUM_REPORTALIASLEXISORT = 1;
        public const int    SNOW_ENUM_CLASSPROPREPORTISORT = 2;
        public const int    SNOW_ENUM_CLASSPROPLEXISORT = 3;
        public const string HTTPHEADER_AUTHORIZATION_BASIC = "Basic";
        /// <summary>
        /// Parameter markers: ADIF parameters start with "@" and report parameters start with ":".
        /// </summary>
        public const string Briritor_ADIFParams_StartWith = "@";
        public const string Briritor_ReportParams_StartWith = ":";

        /// <summary>
        /// Stored values for the elevated rights setting. Only "DonotUse" turns elevated rights off
        /// in HasElevatedRights; "Unknown" leaves them on.
        /// </summary>
        public const string UseElevatedRights_DontUse = "DonotUse";
        public const string UseElevatedRights_UnKnown = "Unknown";

        public const string SNOWPROP_PageSetREFSTR = "PageSetREFSTR";

        /* Resource strings */
        public static readonly string SCHEMAEDIT_COLUMNNAME    = ExtensionsTr.Translate(@"ServiceNow Column Name", true);
        /// <summary>
        /// These readonly strings are translated once, when the type is first used, so later
        /// language changes do not affect them.
        /// </summary>
        public static readonly string SCHEMAEDIT_COLUMNREQUIRED = ExtensionsTr.Translate(@"Include", true);
        public static readonly string SCHEMAEDIT_COLUMNNETCHANGE = ExtensionsTr.Translate(@"Net Change", true);
        public static readonly string SCHEMAEDIT_COLUMNTYPE    = ExtensionsTr.Translate(@"Type", true);
        public static readonly string SCHEMAEDIT_COLUMNSIZE    = ExtensionsTr.Translate(@"Size", true);
        public static readonly string SCHEMALIST_SELECTDATACONNECTIONNAME = ExtensionsTr.Translate(@"Select relevant configuration of XML element DataConnection", true);
        public static readonly string SCHEMALIST_SELECTSCHEMA = ExtensionsTr.Translate(@"Select Entry...", true);
        public static readonly string SNOWEXPORT_SELECTBRIRITORREPORT = ExtensionsTr.Translate(@"Select a Report...", true);
        public static readonly string SCHEMALIST_ENTRYNOTCREATED = ExtensionsTr.Translate(@" (Entry not created)", true);
        public static readonly string SNOWEXPORTATTRMAPCOLUMN_SERVICECOLUMNNAME = ExtensionsTr.Translate(@"ServiceNow Web Service Field", true);
        public static readonly string SNOWEXPORTATTRMAPCOLUMN_SERVICETRANSFORMMAPNAME = ExtensionsTr.Translate(@"ServiceNow Transform Map", true);
        public static readonly string SNOWEXPORTATTRMAPCOLUMN_SERVICETABLENAME = ExtensionsTr.Translate(@"ServiceNow Table", true);
        public static readonly string SNOWEXPORTATTRMAPCOLUMN_SERVICEPROPERTY = ExtensionsTr.Translate(@"ServiceNow Property", true);
        public static readonly string SNOWEXPORTATTRMAPCOLUMN_SERVICEPROPERTYTYPE = ExtensionsTr.Translate(@"ServiceNow Property Type", true);
        public static readonly string SNOWEXPORTATTRMAPCOLUMN_CHARACTERISTIC = ExtensionsTr.Translate(@"Characteristics", true);
        public static readonly string SNOWEXPORTATTRMAPCOLUMN_BRIRITORCLASSPROPERTY = ExtensionsTr.Translate(@"Briritor Property", true);
        public static readonly string SNOWEXPORTATTRMAPCOLUMN_ALFAEXISTINGCLSPROP = ExtensionsTr.Translate(@"Existing Briritor Property", true);
        /// <summary>
        /// Format placeholders: {0} is the connection and {1} is the entry. In the empty-response
        /// message below, {0} is the entry and {1} is the connection.
        /// </summary>
        public static readonly string SCHEMAENTRY_READINFO_NOENTRY = ExtensionsTr.Translate(@"The entry {1} for connection {0} will not be executed because the required ADIF entry is not available.", true);
        public static readonly string SCHEMAENTRY_READINFO_INACTIVE = ExtensionsTr.Translate(@"The entry {1} for connection {0} will not be executed because it is inactive.", true);
        public static readonly string SCHEMAENTRY_READINFO_INVALIDNUMRECORDS = ExtensionsTr.Translate(@"The connection {1} returned an empty response for the ServiceNow API call with entry {0}.", true);
        public static readonly string SCHEMAENTRY_CREATE_ERROR                = ExtensionsTr.Translate(@"Invalid {0}: {1} - {2}.  ", true);
        public static readonly string SNOWEXPORT_NETCHANGEPARAMETER = ExtensionsTr.Translate(@"Select Net Change parameter", true);
        /// <summary>
        /// Not translated, because it serves as the XML root element name for execution
        /// instructions on both write and read.
        /// </summary>
        public static readonly string SNOWEXPORTENTRY_EXECUTIONINSTRUCTIONS = @"ExecutionInstructions";
        public static readonly string SNOWCLIENTERROR_HTTPRESPONSEMSG = ExtensionsTr.Translate("HTTP client response failed. ServiceNow response: '{0}'", true);
        public static readonly string SNOWCLIENTERROR_CERTIFICATERROR = ExtensionsTr.Translate("You are trying to connect to a service that is protected with a certificate. This certificate has not been accepted. Please contact your system administrator for support.", true);
        public static readonly string SNOWCLIENTERROR_JSONFORMATERROR = ExtensionsTr.Translate("Invalid JSON object received from server.", true);
        public static readonly string SNOWAUTHFAILED_MESSAGE      = ExtensionsTr.Translate("Connection to URL {0} failed.", true);
        public static readonly string SNOWAUTHFAILED_RETRYBASIC   = ExtensionsTr.Translate("The connection was not successful using oAuth. Basic authentication has been used.", true);
        public static readonly string SNOWAUTHFAILED_OAUTHFAILED  = ExtensionsTr.Translate("Creation of entries unsuccessful. Could not connect via oauth.", true);
        public static readonly string SERVICENOWCONFIG_ELEVATEDRIGHTSMISMATCH = ExtensionsTr.Translate(@"There is a mismatch between elevated rights configuration and exisitng scheme entry.", true);
        public static readonly string SCHEMAENTRY_INFO_UPDTEDENTRY = ExtensionsTr.Translate(@"The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed.", true);
    }

    /// <summary>
    /// Static helpers with no state of their own; every method works only on its arguments and the
    /// context it is given.
    /// </summary>
    public static class BriritorServiceNowCommon
    {
        /// <summary>
        /// Returns Configuration Instance
        /// </summary>
        /// <param name="oCntx"></param>
        /// <param name="sXMLConfigName"></param>
        /// <returns></returns>
        public static ServiceNowExtensionConfig GetConfigFromContext(IAlfaContext oCntx, string sXMLConfigName)
        {
            // The short overload skips server variable substitution and discards the error list,
            // so the raw XmlDef is deserialized and the API paths are left as written.
            return GetConfigFromContext(oCntx, sXMLConfigName, out var _, false);
        }

        /// <summary>
        /// Returns Configuration Instance
        /// </summary>
        /// <param name="oCntx"></param>
        /// <param name="sXMLConfigName"></param>
        /// <param name="ErrorVars"></param>
        /// <param name="bApplySerVar"></param>
        /// <returns></returns>
        public static ServiceNowExtensionConfig GetConfigFromContext(IAlfaContext oCntx, string sXMLConfigName, out List<string> ErrorVars, bool bApplySerVar = true)
        {
            // The error list is always created, even when no problems are found, so callers can
            // check Count without a null test.
            ErrorVars = new List<string>();
            // If the XML object is missing, an error is recorded but execution continues; without
            // server variables a null XmlDef then leads GetConfigFromXMLString to return null.
            AlfaXmlObject oXmlObj = CommonUtils.GetXmlObject(oCntx, sXMLConfigName);
            if (oXmlObj == null)
            {
                ErrorVars.Add(Tr.Translate(@"Configuration file is not available."));
            }

            string sXMLConfig = oXmlObj?.XmlDef;

            if (bApplySerVar)
            {
                // Replaces the raw XmlDef with the substituted text. Any unresolved variable names
                // are added to ErrorVars, which can be passed to ShowExceptionUponError.
                sXMLConfig = AlfaUtils.ApplyServerVarsToXmlObject(oCntx.ModelSource, oXmlObj, ErrorVars, false);
            }
            // The same flag decides whether API paths get normalized, so paths are only changed
            // once the real values are in place.
            return GetConfigFromXMLString(sXMLConfig, bApplySerVar);

        }

        /// <summary>
        /// Returns Configuration Instance from XML content
        /// </summary>
        /// <param name="sInput"></param>
        /// <param name="bApplySerVar"></param>
        /// <returns></returns>
        private static ServiceNowExtensionConfig GetConfigFromXMLString(string sInput, bool bApplySerVar)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ServiceNowExtensionConfig));

            // An empty or whitespace-only input yields null instead of a deserialization error.
            if (string.IsNullOrWhiteSpace(sInput))
            {
                return null;
            }
            else
            {
                ServiceNowExtensionConfig oServiceNowConfig = new ServiceNowExtensionConfig();
                using (Stream stream = FileHelper.GetStreamFromString(sInput))
                {
                    // A malformed document makes XmlSerializer throw an InvalidOperationException,
                    // and this method does not catch it.
                    oServiceNowConfig = (ServiceNowExtensionConfig)xmlSerializer.Deserialize(stream);
                }

                // Proxy resolution runs on every successful load, including loads without server
                // variables.
                UpdateBasedonDefaultProxyDetails(oServiceNowConfig);

                // When server variable is not getting replaced then no update on path is required
                if (!bApplySerVar)
                {
                    return oServiceNowConfig;
                }

                // Runs only after server variables are applied, so it normalizes the substituted
                // values rather than placeholders.
                return UpdateServiceApiPath(oServiceNowConfig);
            }
        }

        /// <summary>
        /// Remove slash in API path and add slash at the end of service. The updates are required by the extension.
        /// </summary>
        /// <param name="oConfigToChange"></param>
        /// <returns></returns>
        private static ServiceNowExtensionConfig UpdateServiceApiPath(ServiceNowExtensionConfig oConfigToChange)
        {
            string sSlash = @"/";
            string sUpdates = string.Empty;

            // Entries without ServiceAccessDetails are skipped by the early return inside the
            // lambda.
            oConfigToChange.DataTransferMappings.lstDataTransferMapping.ForEach(item =>
            {
                if (item.ServiceAccessDetails == null)
                {
                    return;
                }

                string sApiPath = item.ServiceAccessDetails.apipath;
                if (!string.IsNullOrWhiteSpace(sApiPath))
                {
                    if (sApiPath.StartsWith(sSlash) || sApiPath.EndsWith(sSlash))
                    {
                        // Trim removes every leading and trailing slash, so "//table//" becomes
                        // "table".
                        sApiPath = sApiPath.Trim('/');
                        sUpdates = sApiPath;
                    }
                }
                item.ServiceAccessDetails.apipath = sApiPath;

                string sSerName = item.ServiceAccessDetails.service;
                if (!string.IsNullOrWhiteSpace(sSerName))
                {
                    if (!sSerName.EndsWith(sSlash))
                    {
                        sSerName += sSlash;
                        // sUpdates is overwritten on each change, so the log line below shows only
                        // the most recent change.
                        sUpdates = sApiPath + " - " + sSerName + " updated";
                    }
                }
                item.ServiceAccessDetails.service = sSerName;
            });

            // The log is written once per load, with no log writer and entry type NONE.
            FileHelper.WriteLogs(@"UpdateServiceApiPath : " + sUpdates, null, AlfaLogEntryType.NONE);
            return oConfigToChange;
        }

        /// <summary>
        /// Update information in all connection setting using proxy connection info
        /// </summary>
        /// <param name="oConfigToChange"></param>
        private static void UpdateBasedonDefaultProxyDetails(ServiceNowExtensionConfig oConfigToChange)
        {
            // Without a default proxy in the configuration, no service gets a ProxyConnection,
            // including services that name a proxy.
            if (oConfigToChange.Proxy == null)
            {
                return;
            }

            // Resolves the proxy for each service. No name means the default proxy, "None" in any
            // case means an empty ProxyDetail, and any other name is looked up with
            // GetAdditionalProxy on the default proxy.
            oConfigToChange.DataTransferMappings?.lstDataTransferMapping.ForEach(item =>
            {
                if (item.ServiceAccessDetails == null)
                {
                    return;
                }

                ProxyDetail oDefaultProxyConn = oConfigToChange.Proxy;
                {
                    // A missing Proxy attribute falls back to the default proxy; the null name is
                    // passed along with it.
                    if (item.ServiceAccessDetails.Proxy == null)
                    {
                        // default is being used
                        item.ServiceAccessDetails.ProxyConnection = new AdditionalProxyInfo(oDefaultProxyConn, item.ServiceAccessDetails.Proxy);
                        return;
                    }

                    // A case-insensitive "None" gives a blank ProxyDetail, which opts the service
                    // out of the default proxy.
                    if (string.Equals(item.ServiceAccessDetails.Proxy, SNOW_NONE, StringComparison.OrdinalIgnoreCase))
                    {
                        item.ServiceAccessDetails.ProxyConnection = new AdditionalProxyInfo(new ProxyDetail(), item.ServiceAccessDetails.Proxy);
                        return;
                    }

                    // A Proxy value that is empty or whitespace but not null matches none of the
                    // branches, so ProxyConnection stays unset for that service.
                    if (!string.IsNullOrWhiteSpace(item.ServiceAccessDetails.Proxy))
                    {
                        oDefaultProxyConn = oConfigToChange.Proxy.GetAdditionalProxy(item.ServiceAccessDetails.Proxy);
                        item.ServiceAccessDetails.ProxyConnection = new AdditionalProxyInfo(oDefaultProxyConn, item.ServiceAccessDetails.Proxy);
                    }
                }
            });
        }

        /// <summary>
        /// Write Execution Instruction in XML file format 
        /// </summary>
        /// <param name="oCurrentEntryExecution"></param>
        /// <returns></returns>
        public static string SerializeExecutionInstruction(EntryExecutionInstruction oCurrentEntryExecution)
        {
            string sOutput = string.Empty;
            if (oCurrentEntryExecution == null)
            {
                return sOutput;
            }

            // The selected report and the net-change list cannot be written directly, so they are
            // flattened into the string properties NetChangeFiled and sAlfaReport, which the
            // serializer writes.
            string sExecInstructXML = oCurrentEntryExecution.SelectedReport != null
                ? XmlSerializableUtils.WriteXml(oCurrentEntryExecution.SelectedReport)
                : string.Empty;

            string sNetChangeField = string.Empty;
            // For fields ["a","b"] the stored value is "a,b"; a null or empty list stores an empty
            // string.
            if (oCurrentEntryExecution.NetChangeFields?.Count > 0)
            {
                sNetChangeField = string.Join(@",", oCurrentEntryExecution.NetChangeFields);
            }

            // This changes the caller's instance, so its NetChangeFiled and sAlfaReport stay
            // updated after the call.
            oCurrentEntryExecution.NetChangeFiled = sNetChangeField;
            oCurrentEntryExecution.sAlfaReport = sExecInstructXML;

            // The root element is forced to "ExecutionInstructions", and the reader must use the
            // same root or deserialization fails.
            XmlSerializer oSerializer = new XmlSerializer(typeof(EntryExecutionInstruction), new XmlRootAttribute() { ElementName = SNOWEXPORTENTRY_EXECUTIONINSTRUCTIONS });

            Stream oStream = new MemoryStream();

            oSerializer.Serialize(oStream, oCurrentEntryExecution);
            
            // FileHelper.GetStringFromStream turns the serialized memory stream into the returned
            // XML text.
            sOutput = FileHelper.GetStringFromStream(oStream);
            return sOutput;
        }

        /// <summary>
        /// Read Execution Instruction XML to load selected values and values from report instruction XML
        /// </summary>
        /// <param name="sExInstructions"></param>
        /// <returns></returns>
        public static EntryExecutionInstruction DeSerializeExecutionInstruction(string sExInstructions)
        {
            // Blank input returns null; GetDisplayNameFromExecInst relies on this to fall back to
            // the raw string.
            if (string.IsNullOrWhiteSpace(sExInstructions))
            {
                return null;
            }

            // Any failure, including XML that is not an execution instruction, returns null
            // instead of throwing.
            try
            {
                EntryExecutionInstruction oEntryEx = new EntryExecutionInstruction();
                using (Stream oStream = FileHelper.GetStreamFromString(sExInstructions))
                {
                    XmlSerializer oSerializer = new XmlSerializer(typeof(EntryExecutionInstruction), new XmlRootAttribute() { ElementName = SNOWEXPORTENTRY_EXECUTIONINSTRUCTIONS });
                    oEntryEx = (EntryExecutionInstruction)oSerializer.Deserialize(oStream);

                    // Rebuilds the report object from the embedded XML that
                    // SerializeExecutionInstruction stored in sAlfaReport.
                    if (!string.IsNullOrWhiteSpace(oEntryEx?.sAlfaReport))
                    {
                        AlfaReport oAlfaReport = new AlfaReport();
                        XmlSerializableUtils.ReadXml(oAlfaReport, oAlfaReport.XmlElementTag, oEntryEx.sAlfaReport);

                        oEntryEx.SelectedReport = oAlfaReport;
                    }
                }

                // Splits the comma-joined names back into a list, so "a,b" becomes ["a","b"]. A
                // field name that itself contains a comma would come back as two names.
                if (!string.IsNullOrWhiteSpace(oEntryEx?.NetChangeFiled))
                {
                    oEntryEx.NetChangeFields = new List<string>();
                    oEntryEx.NetChangeFields = oEntryEx.NetChangeFiled.Split(',').ToList();
                }

                // Entries saved without a display option get value 2
                // (SNOW_ENUM_CLASSPROPREPORTISORT), stored as the string "2".
                if (oEntryEx?.EntrylstAttributes != null
                    && string.IsNullOrWhiteSpace(oEntryEx.EntrylstAttributes.AlfaReportDisplayOption))
                {
                    oEntryEx.EntrylstAttributes.AlfaReportDisplayOption = SNOW_ENUM_CLASSPROPREPORTISORT.ToString();
                }

                return oEntryEx;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds one warning from the unresolved server variable names, writes it to the given log
        /// writer and returns it. A null or empty list gives an empty string and writes nothing;
        /// for ["A","B"] the names are joined as "A, B".
        /// </summary>
        public static string ShowExceptionUponError(List<string> NotFound, ADIF_LogWriter ologWriter)
        {
            if (NotFound == null || NotFound.Count <= 0)
            {
                return string.Empty;
            }
            
            string sErrorMsg = string.Format(ExtensionsTr.Translate(@"Invalid server variable(s) found in the configuration: {0}.", true), string.Join(@", ", NotFound));
            FileHelper.WriteLogs(sErrorMsg, ologWriter, AlfaLogEntryType.WARNING);
            return sErrorMsg;
        }

        /// <summary>
        /// Same as the overload above, but logs through the context's LogWriter; a null context
        /// passes a null writer.
        /// </summary>
        public static string ShowExceptionUponError(List<string> NotFound, IAlfaContext oAlfaCntx)
        {
            if (NotFound == null || NotFound.Count <= 0)
            {
                return string.Empty;
            }
            
            string sErrorMsg = string.Format(ExtensionsTr.Translate(@"Invalid server variable(s) found in the configuration: {0}.", true), string.Join(@", ", NotFound));
            FileHelper.WriteLogs(sErrorMsg, oAlfaCntx?.LogWriter, AlfaLogEntryType.WARNING);
            return sErrorMsg;
        }

        /// <summary>
        /// This method returns DataTransferMapping based on execution instruction selected connection name, type amd entry name
        /// </summary>
        /// <param name="oSNOWExecInstruct"></param>
        /// <param name="oSNOWConfig"></param>
        /// <returns></returns>
        public static DataTransferMapping GetDataTransferMapBasedonExecuteInstruct(EntryExecutionInstruction oSNOWExecInstruct, ServiceNowExtensionConfig oSNOWConfig)
        {
            // Finds the mapping whose data connection name and entry name both match the
            // instruction, ignoring case. The first match wins because of bAssigned, later matches
            // are ignored, and null is returned if nothing matches.
            bool bAssigned = false;

            if (oSNOWExecInstruct == null || oSNOWConfig == null)
            {
                return null;
            }

            DataTransferMapping oDataTransMap = null;
            // The loops run to the end even after a match, because ForEach cannot be exited early;
            // bAssigned only prevents later overwrites.
            oSNOWConfig.DataTransferMappings.lstDataTransferMapping.ForEach(item =>
            {
                item.GenericConnectivity.Dataconnections.ForEach(iDataCon =>
                {
                    if (string.Equals(iDataCon.DataConnectionName, oSNOWExecInstruct?.DataConnectionName,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        iDataCon.Entry.ForEach(iEntry =>
                        {
                            if (!bAssigned)
                            {
                                if (string.Equals(iEntry.Name, oSNOWExecInstruct?.DataConnectionEntryName,
                                    StringComparison.OrdinalIgnoreCase))
                                {
                                    oDataTransMap = item;
                                    bAssigned = true;
                                }
                            }
                        });
                    }
                });
            });

            return oDataTransMap;
        }

        /// <summary>
        /// Update CSV header line with prefix
        /// </summary>
        /// <param name="sInput"></param>
        /// <param name="sPrefix"></param>
        /// <returns></returns>
        public static string UpdateCSVHeaderLine(string sInput, string sPrefix = "")
        {
            // always remove all invalid xml chars in csv response
            sInput = sInput.RemoveInvalidXmlChars();

            // if prefix is empty then return the response since no change is required
            if (string.IsNullOrWhiteSpace(sPrefix))
            {
                return sInput;
            }

            // Matches a comma only when an even number of quote characters follows it, which means
            // the comma is outside any quoted field. For the header a,"b,c",d this splits into a,
            // "b,c" and d.
            var queryRegex = new Regex("(,)(?=(?:[^\"]|\"[^\"]*\")*$)");
            var csvString = new StringBuilder();
            using (StreamReader reader = new StreamReader(FileHelper.GetStreamFromString(sInput)))
            {
                var headLine = reader.ReadLine(); // reads the first line.
                if (headLine != null)
                {
                    // Regex.Split also returns captured groups, so the commas themselves come back
                    // as items and are filtered out here.
                    var splitData = queryRegex.Split(headLine).Where(s => s != ",").ToList();
                    var lstDst = new List<string>();
                    // Each header field, quotes included, is passed to AddStringAt with the prefix
                    // and position 1.
                    splitData.ForEach(item => { lstDst.Add(item.AddStringAt(sPrefix, 1));});
                    headLine = string.Join(@",", lstDst);
                }
                
                // Data lines are copied unchanged. Lines are rejoined with Environment.NewLine, so
                // the original line endings are replaced.
                csvString.Append(headLine);
                while (!reader.EndOfStream)
                {
                    headLine = reader.ReadLine(); // reads the next line.
                    csvString.Append(Environment.NewLine);
                    csvString.Append(headLine);
                }
            }
            return csvString.ToString();
        }

        /// <summary>
        /// This method creates net change parameter on based on list of field name and last ran date
        /// </summary>
        /// <param name="lstColumnFields"></param>
        /// <param name="sLastRanDate"></param>
        /// <returns></returns>
        public static string CreateNetChangeParameter(List<string> lstColumnFields, string sLastRanDate)
        {
            string sParamSeq = string.Empty;
            // Returns an empty string when there is no last-run date or no fields, which means no
            // net-change filter is applied.
            if (string.IsNullOrWhiteSpace(sLastRanDate) || lstColumnFields == null || lstColumnFields.Count <= 0)
            {
                return sParamSeq;
            }

            // Convert.ToDateTime parses with the current culture and throws FormatException if the
            // text cannot be parsed.
            DateTime dtTime = Convert.ToDateTime(sLastRanDate);
            // Only the date part is used, zero-padded and fixed at 23:59:59. A day with month 3
            // and day 7 gives a fragment like '<year>-03-07','23:59:59', whatever the time in the
            // stored value.
            string sDateVal = $"'{dtTime.Year}-{dtTime.Month.ToString().PadLeft(2, '0')}-{dtTime.Day.ToString().PadLeft(2, '0')}','23:59:59'";
            lstColumnFields.ForEach(item =>
            {
                if (!string.IsNullOrWhiteSpace(sParamSeq))
                {
                    sParamSeq += @"^";
                }
                // Each field becomes field>javascript:gs.dateGenerate(...), joined with "^". For
                // fields x and y the result is
                // x>javascript:gs.dateGenerate(d)^y>javascript:gs.dateGenerate(d).
                sParamSeq += item + @">javascript:gs.dateGenerate(" + sDateVal + ")";
            });
            
            return sParamSeq;
        }

        /// <summary>
        /// Returns display name based on execution instruction
        /// </summary>
        /// <param name="sExecutionInstruction"></param>
        /// <returns></returns>
        public static string GetDisplayNameFromExecInst(string sExecutionInstruction)
        {
            // Starts from the raw instruction text, so text that cannot be deserialized is shown
            // as it is.
            string sDisplayname = sExecutionInstruction;
            EntryExecutionInstruction oEntryInstruction = DeSerializeExecutionInstruction(sExecutionInstruction);
            if (oEntryInstruction != null)
            {
                // Entry name comes first, so the label reads "Entry (Connection)".
                sDisplayname = GetDisplaySchemeName(oEntryInstruction.DataConnectionEntryName, oEntryInstruction.DataConnectionName);
            }

            return sDisplayname;
        }

        /// <summary>
        /// Returns the display format
        /// </summary>
        /// <param name="sEntryName"></param>
        /// <param name="sDataConnectionName"></param>
        /// <returns></returns>
        public static string GetDisplaySchemeName(string sEntryName, string sDataConnectionName)
        {
            return string.Format(SNOW_SCHEMEENTRYDISPLAYFORMAT, sEntryName, sDataConnectionName);
        }

        /// <summary>
        /// Pre-select rows in grid situations when no row is selected.
        /// </summary>
        /// <param name="oDataSet">Current dataset</param>
        /// <param name="oSelectedItem">String with selected guids (semicolon separated)</param>
        public static void PreSelectRows(ref AlfaDataSet oDataSet, AlfaStrArray oSelectedItem)
        {
            // Selects each row whose first column value appears in oSelectedItem. Rows that do not
            // match are left as they are, so existing selections are never cleared.
            for (int iRow = 0; iRow < oDataSet.Rows.Count; iRow++)
            {
                if (oSelectedItem.Contains(oDataSet.Rows[iRow].GetString(0, true)))
                {
                    oDataSet.Rows[iRow].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Create the legend that describes tha images used
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="bImport"></param>
        public static void CreateImageLegend(ref AlfaPresentationDataSet anObject, bool bImport = false)
        {
            // Legend
            var oLegend = anObject.CreateLegend();
            // The legend title is run through ExtensionsTr.Tr here and then passed to
            // ExtensionsTr.Translate again when the group is created.
            var sIconDescription = ExtensionsTr.Tr("Icon Descriptions");
            anObject.ShowFloatingToolInEditMode = true;
            AlfaPOLegendGroup oGroup = oLegend.CreateGroup(ExtensionsTr.Translate(sIconDescription, true));
            oGroup.Layout = AlfaPOLegendLayoutType.Horizontal;

            oGroup.CreateIcon(@"ItemAddedNewly", AlfaIconType.OriginalImage, ExtensionsTr.Tr("Object added newly."));
            oGroup.CreateIcon(@"ItemRemoved", AlfaIconType.OriginalImage, ExtensionsTr.Tr("Object removed."));
            oGroup.CreateIcon(@"ItemUnchanged", AlfaIconType.OriginalImage, ExtensionsTr.Tr("Object unchanged."));

            // Import legends show only the three add, remove and unchanged icons. Other legends
            // add the conflict and change icons and the "*C" and "*D" caption boxes.
            if (!bImport)
            {
                oGroup.CreateIcon(@"Info", AlfaIconType.OriginalImage, ExtensionsTr.Tr("Conflicting data type definition between ServiceNow and Briritor."));
                oGroup.CreateIcon(@"ItemChangedByBriritor", AlfaIconType.OriginalImage, ExtensionsTr.Tr("Object changed in Briritor."));
                oGroup.CreateIcon(@"ItemChangedExternal", AlfaIconType.OriginalImage, ExtensionsTr.Tr("Object changed in ServiceNow."));
                oGroup.CreateRectangleWithCaption(ExtensionsTr.Tr("Coalesce"), @"*C");
                oGroup.CreateRectangleWithCaption(ExtensionsTr.Tr("DisplayValue"), @"*D");
            }
        }

        /// <summary>
        /// Returns false only when useElevatedRights equals "DonotUse", ignoring case. Null info, a
        /// blank value, "Unknown" or any other value gives true.
        /// </summary>
        public static bool HasElevatedRights(ServiceAccessInfo anSvrAccessInfo)
        {
            if (anSvrAccessInfo == null || string.IsNullOrWhiteSpace(anSvrAccessInfo.useElevatedRights))
            {
                return true;
            }

            if (string.Equals(anSvrAccessInfo.useElevatedRights, UseElevatedRights_DontUse, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Token response parsed by Newtonsoft.Json; each property is bound to its OAuth field name
    /// through JsonProperty.
    /// </summary>
    public class OauthResponse
    {
        private string _accessToken;

        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken
        {
            get => _accessToken;
            set => _accessToken = value;
        }

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Kept as a string, so callers must parse it before using it as a number of seconds.
        /// </summary>
        [JsonProperty(PropertyName = "expires_in")]
        public string ExpiresIn { get; set; }

        [JsonProperty(PropertyName = "scope")]
        public string Scope { get; set; }
    }

    /// <summary>
    /// XML-bound list of ServiceNow-to-ADIF type pairs. Each pair is one DataType element, and the
    /// flag is read from the UnknownServiceNowTypeAsString attribute.
    /// </summary>
    public class SNOWDataTypeMappings
    {
        [XmlElement("DataType")]
        public List<SNOWDataType> DataType { get; set; }

        [XmlAttribute("UnknownServiceNowTypeAsString")]
        public bool UnknownServiceNowTypeAsString { get; set; }

    }

    /// <summary>
    /// One type pair, read from the ServiceNowType and ADIFType attributes of a DataType element.
    /// </summary>
    public class SNOWDataType
    {
        [XmlAttribute("ServiceNowType")]
        public string ServiceNowDataType { get; set; }

        [XmlAttribute("ADIFType")]
        public string ADIFDataType { get; set; }
    }
}
