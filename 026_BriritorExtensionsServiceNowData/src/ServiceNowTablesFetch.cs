/*
 * Pulls ServiceNow table data and table schemas over REST and writes them out as XML or JSON
 * files. GetTables resolves the entry's root node, asks the stats API for the record count, splits
 * that count into page-sized offset ranges and fetches the pages in parallel through ReadasXML or
 * ReadasJSON. Each page is reshaped to the configured attribute names and then counted and saved
 * under a shared lock. CreateTableSchema fetches a table's ?SCHEMA document and turns it into an
 * XSD, filling _AllColumnDetails as it goes. Every request goes through MakeTableCall or the
 * injected HTTP client, and an Unauthorized reply gets one token refresh and retry.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    public class ServiceNowTablesFetch : ServiceNowAPIFetch
    {
        /// <summary>
        /// Column name, type and size for each schema column, rebuilt from scratch by every
        /// CreatingXSDFromXMLDetails call.
        /// </summary>
        public List<ColumnDetail> _AllColumnDetails { get; set; }
        /// <summary>
        /// Text of the most recent HTTP or schema failure, overwritten by each failing call;
        /// certificate failures go to the inherited _sErrorMessage instead.
        /// </summary>
        public string sErrorMessage { get; set; }
        /// <summary>
        /// Variant that takes a log writer and output directory for the base class; both
        /// constructors store the client that every request in this class is sent through.
        /// </summary>
        public ServiceNowTablesFetch(ServiceNowExtensionConfig extCnfg, ADIF_LogWriter oLogWriter, string sDir, ServiceNowHttpClient anSnowClient)
            : base(extCnfg, oLogWriter, sDir)
        {
            // Starts empty so callers can test it for content after a call.
            sErrorMessage = string.Empty;
            _snowHttpClient = anSnowClient;
        }

        /// <summary>
        /// Variant that passes only the configuration to the base class.
        /// </summary>
        public ServiceNowTablesFetch(ServiceNowExtensionConfig extCnfg, ServiceNowHttpClient anSnowClient) : base(extCnfg)
        {
            sErrorMessage = string.Empty;
            _snowHttpClient = anSnowClient;
        }

        /// <summary>
        /// Builds the XSD for the table, saves it as an xml file named after the table and returns
        /// it. An empty string means the request failed. ServiceNow error text is returned and
        /// saved in place of the schema, and exceptions from building the XSD reach the caller.
        /// </summary>
        public string CreateTableSchema(string sSNowTableName, bool bIncludeDisplayValue = true)
        {
            // Passing false for retryauth permits exactly one token refresh and retry on a 401.
            string sSchemaData = MakeTableSchema(sSNowTableName, false, bIncludeDisplayValue);
            SaveContentFiles(sSchemaData, sSNowTableName, "xml");
            return sSchemaData;
        }

        /// <summary>
        /// Method to ge the list of cis of ServiceNow
        /// </summary>
        public void GetTables(ServiceAccessInfo oSvcAccessDetails, ServiceNowDataConnection oDataConnection, EntryInfo tableItem)
        {
            // A missing connection ends the call quietly, with nothing logged.
            if (oDataConnection == null) { return; }

            int iOffset = 0;

            // A zero or negative configured page size falls back to the inherited default.
            int iPageSize = (oDataConnection.PageSize <= 0) ? iDefaultPageSize : oDataConnection.PageSize;
            // Only -1, which ParallelOptions treats as unbounded, or a positive count is accepted;
            // for example 0 or -5 falls back to the inherited default.
            int iMaxThread = (oDataConnection.MaxThreadCount != 0 && oDataConnection.MaxThreadCount >= -1) ? oDataConnection.MaxThreadCount : iDefaultMaxThreadCount;
            string sLoggerString = string.Format("{0} ({1})", tableItem.Name, oDataConnection.DataConnectionName);

            // Item1 is the name passed to the file saver, Item2 the record element or key name,
            // Item3 an active flag, and Item4 the attribute names kept from each record.
            Tuple<string, string, bool, List<string>> tpResult = GetRootNode(sLoggerString);

            // Without both a file name and a record element name there is nowhere to write, so the
            // entry is logged and skipped.
            if (string.IsNullOrWhiteSpace(tpResult.Item1) || string.IsNullOrWhiteSpace(tpResult.Item2))
            {
                // The NOENTRY message is formatted with the entry name and the connection name.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_READINFO_NOENTRY), tableItem.Name, oDataConnection.DataConnectionName), _LogWriter, AlfaLogEntryType.INFO);
                return;
            }
            if (!tpResult.Item3)
            {
                // An inactive entry is logged and skipped before any data request is made.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_READINFO_INACTIVE), tableItem.Name, oDataConnection.DataConnectionName), _LogWriter, AlfaLogEntryType.INFO);
                return;
            }

            /* get the status message to get the total number of count to be received */
            GetMultiCallStatus(tableItem);

            /* If the total number of call possible return */
            if (lSNOWRecordCount <= 0)
            {
                // This runs when GetMultiCallStatus found no count or a zero count, so no page
                // requests are sent.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_READINFO_INVALIDNUMRECORDS), tableItem.Name, oDataConnection.DataConnectionName), _LogWriter, AlfaLogEntryType.INFO);
                return;
            }

            // Produces half-open ranges of at most iPageSize records; for example 250 records with
            // page size 100 give (0,100), (100,200) and (200,250). Each range's start becomes a
            // sysparm_offset.
            var rangePartitioner = Partitioner.Create(iOffset, lSNOWRecordCount, iPageSize);

            // More than one page switches CreateOutputFile to one file per page; a single page
            // keeps everything in one document.
            if (lSNOWRecordCount > iPageSize)
            {
                // Only set to true here; when the count fits in one page the flag keeps whatever
                // value it already had.
                bCreateSplitFiles = true;
            }

            // Counts the records actually received, to compare with the stats count logged below.
            int iRecordCount = 0;

            if (!oDataConnection.UseJson)
            {
                // XML responses are requested whenever the connection does not ask for JSON.
                iRecordCount = ReadasXML(tpResult, rangePartitioner, iMaxThread, iPageSize, tableItem.ID, oDataConnection.IncludeDisplayValue);
            }
            else
            {
                iRecordCount = ReadasJSON(tpResult, rangePartitioner, iMaxThread, iPageSize, tableItem.ID, oDataConnection.IncludeDisplayValue);
            }

            // A received count below the available count means some pages were skipped after
            // logging an error.
            FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Number of records {0} {1} - Available : {2} & Received : {3}"), tableItem.Name, oDataConnection.DataConnectionName, lSNOWRecordCount, iRecordCount), _LogWriter, AlfaLogEntryType.INFO);
        }

        /// <summary>
        /// Fetches every offset range concurrently as XML, reshapes each page's records, and
        /// returns the total number of records received.
        /// </summary>
        private int ReadasXML(Tuple<string, string, bool, List<string>> tpResult, OrderablePartitioner<Tuple<int, int>> rangePartitioner, int iMaxThread, int pagesize, string sTableID, bool bIncludeDispValue)
        {
            // Document used when pages are not split; records from every page accumulate in this
            // shared instance.
            XDocument xObject = new XDocument(new XElement(tpResult.Item2 + "_root"));

            int iRecordCount = 0;
            // Starts at -1 so the first increment in split mode gives file index 0; in single-file
            // mode it stays -1.
            int iFileCount = -1;

            // Passed as false, so CreateOutputFile's write condition holds on every page.
            bool bNext = false;

            object oLockMe = new object();
            // A return inside this lambda only abandons the current page; the other ranges
            // continue.
            Parallel.ForEach(rangePartitioner, new ParallelOptions { MaxDegreeOfParallelism = iMaxThread }, (aRange, loopState) =>
            {
                /* get offset value from the partition range */
                int iOffset = Convert.ToInt32(aRange.Item1);

                // Arguments: no earlier auth retry, XML rather than JSON, the API path, and the
                // caller's display value setting.
                HttpResponseMessage oResponse = MakeTableCall(sTableID, pagesize, iOffset, false, false, true, bIncludeDispValue);
                // MakeTableCall returns null when the request threw before a response was
                // assigned.
                if (oResponse == null)
                {
                    FileHelper.WriteLogs(ExtensionsTr.Translate("Empty response received"), _LogWriter, AlfaLogEntryType.ERROR);
                    return;
                }

                // The body is read before the status check so that the error body can be logged.
                string sContent = oResponse.Content.ReadAsStringAsync().Result;

                // ServiceNow's error body goes into the log and the page is dropped.
                if (!oResponse.IsSuccessStatusCode)
                {
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Error while reading response from ServiceNow {0}"), sContent), _LogWriter, AlfaLogEntryType.ERROR);
                    return;
                }

                FileHelper.WriteToLogHelper("Response xml from SNOW Server : " + sContent, LogSubjects.REST, LogHelperType.Debug);

                // Characters XML does not allow would make the parse below throw, so they are
                // stripped first.
                sContent = sContent.RemoveInvalidXmlChars();

                XElement objXElement = null;
                try
                {
                    // Parse failures are logged and leave objXElement null, which drops the page
                    // below.
                    objXElement = XDocument.Parse(sContent).Root;
                }
                catch (Exception ex)
                {
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Error while reading response from ServiceNow {0}"), ex.GetCombinedMessageFromAllExceptions()), _LogWriter, AlfaLogEntryType.ERROR, ex);
                }

                // A page that could not be parsed is skipped without adding to the count.
                if (objXElement == null)
                {
                    return;
                }

                /* Get the error node */
                string sError = GetNodeFromXML(sContent, "error");

                // A well-formed reply can still carry an error element; such a page is logged and
                // dropped.
                if (!string.IsNullOrWhiteSpace(sError))
                {
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Error while reading response from ServiceNow {0}"), sError), _LogWriter, AlfaLogEntryType.ERROR);
                    return;
                }

                // Pages finish in any order, so counting and file writing are serialized here.
                // File indexes therefore follow completion order rather than offset order.
                lock (oLockMe)
                {
                    // Each top-level child of the response root is taken as one record.
                    iRecordCount += objXElement.Elements().Count();
                    CreateOutputFile(bNext, tpResult, xObject, ref iFileCount, objXElement.Elements());
                }
            });

            return iRecordCount;
        }

        /// <summary>
        /// Fetches every offset range concurrently as JSON, reshapes each page to the configured
        /// attributes and writes one json file per page; returns the number of records received.
        /// </summary>
        private int ReadasJSON(Tuple<string, string, bool, List<string>> tpResult, OrderablePartitioner<Tuple<int, int>> rangePartitioner, int iMaxThread, int pagesize, string sTableID, bool bIncludeDispValue)
        {
            int iRecordCount = 0;
            int iFileCount = -1;
            object oLockMe = new object();
            // As in ReadasXML, a return inside the lambda only abandons the current page.
            Parallel.ForEach(rangePartitioner, new ParallelOptions { MaxDegreeOfParallelism = iMaxThread }, (aRange, loopState) =>
            {
                /* get offset value from the partition range */
                int iOffset = Convert.ToInt32(aRange.Item1);

                // Same request as the XML path except that the fifth argument asks for JSON.
                HttpResponseMessage oResponse = MakeTableCall(sTableID, pagesize, iOffset, false, true, true, bIncludeDispValue);
                if (oResponse == null)
                {
                    FileHelper.WriteLogs(ExtensionsTr.Translate("Empty response received"), _LogWriter, AlfaLogEntryType.ERROR);
                    return;
                }

                // The body is read before the status check so that the error body can be logged.
                string sContent = oResponse.Content.ReadAsStringAsync().Result;

                if (!oResponse.IsSuccessStatusCode)
                {
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Error while reading response from ServiceNow {0}"), sContent), _LogWriter, AlfaLogEntryType.ERROR);
                    return;
                }

                FileHelper.WriteToLogHelper("Response json from SNOW Server : " + sContent, LogSubjects.REST, LogHelperType.Debug);

                // The record count, the file index and the file write all change under this lock.
                lock (oLockMe)
                {
                    // The index is taken before the content is checked, so a page that yields
                    // nothing still uses up a number and leaves a gap in the file names.
                    iFileCount++;
                    // Adds this page's record count to iRecordCount by reference, which is safe
                    // only because it runs under the lock.
                    string sOutput = GetNodeFromJSON(sContent, tpResult.Item2, tpResult.Item4, ref iRecordCount);
                    if (string.IsNullOrWhiteSpace(sOutput))
                    {
                        // This covers an empty result array as well as a body that could not be
                        // read.
                        FileHelper.WriteToLogHelper($"Empty content received from SNOW, with current oofset {tpResult.Item2}-{iOffset}", LogSubjects.REST);
                        return;
                    }
                    // The reshaped JSON is written through a stream under the file name from
                    // tpResult.Item1 and the page's index.
                    using (Stream oFileStream = FileHelper.GetStreamFromString(sOutput))
                    {
                        SaveContentToFileFromStream(oFileStream, tpResult.Item1, iFileCount, "json");
                    }
                }
            });
            return iRecordCount;
        }

        /// <summary>
        /// Adds one page's records to an XML document and saves it. In split mode each call starts
        /// a fresh document and takes the next file index. Otherwise the records go into the
        /// caller's shared document, which is written out when bNext is false.
        /// </summary>
        private void CreateOutputFile(bool bNext, Tuple<string, string, bool, List<string>> tpResult, XDocument xObject, ref int iFileCount, IEnumerable<XElement> lstXElment)
        {
            // Reassigning the parameter leaves the caller's shared document untouched, so split
            // pages never accumulate.
            if (bCreateSplitFiles)
            {
                iFileCount++;
                xObject = new XDocument(new XElement(tpResult.Item2 + "_root"));
            }

            // A record whose first child has child elements holds per-field value and
            // display_value pairs and is flattened by SplitUpNodes. A record with flat children is
            // copied element by element, under the record element name from tpResult.Item2.
            lstXElment.ToList().ForEach(item =>
            {
                XElement objXMLSubNode = (item?.FirstNode) as XElement;
                // The first child is the only one tested, so it decides how the whole record is
                // handled.
                if (objXMLSubNode != null && objXMLSubNode.HasElements)
                {
                    List<XNode> xnodes = SplitUpNodes(item.Nodes(), tpResult.Item4);
                    xObject?.Root?.Add(new XElement(tpResult.Item2, xnodes));
                }
                else if (item != null && item.Elements() != null && item.Elements().Count() > 0)
                {
                    xObject?.Root?.Add(new XElement(tpResult.Item2, item.Elements()));
                }
            });

            // Reduces to bCreateSplitFiles || !bNext: split pages are always written, and a single
            // document is written when no further page is flagged.
            if (bCreateSplitFiles || (!bCreateSplitFiles && !bNext))
            {
                System.IO.Stream sPath = new MemoryStream();
                try
                {
                    // Disposing the writer flushes the serialized document into the memory stream
                    // before the stream is saved.
                    using (XmlWriter xwrtr = XmlWriter.Create(sPath, new XmlWriterSettings { Encoding = System.Text.Encoding.UTF8 }))
                    {
                        xObject.WriteTo(xwrtr);
                    }

                    SaveContentToFileFromStream(sPath, tpResult.Item1, iFileCount, "xml");
                }
                catch (Exception ex)
                {
                    // Serialization or save failures are logged, and the page still counts as
                    // received.
                    FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), _LogWriter, AlfaLogEntryType.ERROR, ex);
                }
            }
        }

        /// <summary>
        /// Reads one sys_report record as XML and returns the text of its type field. On a failed
        /// status the raw response body goes into sMsg. A null response leaves sMsg empty and
        /// returns an empty string.
        /// </summary>
        public string GetReportType(string sReportID, ref string sMsg)
        {
            string? sRetType = string.Empty;
            string? strTableData = string.Empty;
            sMsg = string.Empty;

            // The display value setting defaults to true, so type may come back nested with value
            // and display_value children; the HasElements branch handles that shape.
            HttpResponseMessage oResponse = MakeTableCall("sys_report/" + sReportID, 100, 0, false, false, true);
            if (oResponse == null)
            {
                FileHelper.WriteLogs(ExtensionsTr.Translate("Null response received"), _LogWriter, AlfaLogEntryType.ERROR);
                return sRetType;
            }

            if (!oResponse.IsSuccessStatusCode)
            {
                // The caller reads sMsg to tell a rejected request from a report with no type.
                sMsg = oResponse.Content.ReadAsStringAsync().Result;
                return sRetType;
            }

            strTableData = oResponse.Content.ReadAsStringAsync().Result;
            FileHelper.WriteToLogHelper("Response xml from SNOW Server : " + strTableData, LogSubjects.REST, LogHelperType.Debug);

            strTableData = strTableData.RemoveInvalidXmlChars();
            // XDocument.Parse throws on malformed content, and nothing here catches it.
            IEnumerable<XElement>? xelements = XDocument.Parse(strTableData).Root?.Elements();
            if (xelements != null)
            {
                xelements.ToList().ForEach(item =>
                {
                    foreach (XNode xSubNode in item.Nodes())
                    {
                        XElement objXMLSubNode = xSubNode as XElement;
                        if (objXMLSubNode != null)
                        {
                            // The element name is matched case-insensitively.
                            if (string.Equals((objXMLSubNode.Name?.ToString()), "type", StringComparison.OrdinalIgnoreCase))
                            {
                                sRetType = objXMLSubNode.Value;
                                if (objXMLSubNode.HasElements)
                                {
                                    // When type carries nested fields, the raw value child is used
                                    // rather than the combined text.
                                    sRetType = objXMLSubNode?.Element("value")?.Value;
                                }
                            }
                        }
                        // Once a type is found, the rest of this record's nodes are skipped.
                        if (!string.IsNullOrWhiteSpace(sRetType))
                        {
                            break;
                        }
                    }
                });
            }
            return sRetType;
        }

        #region Private method
        /// <summary>
        /// This method will be used to trigger REST api call (XML) for the given table based on the input parameters passed 
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="retryauth"></param>
        /// <returns>string</returns>
        private string MakeTableSchema(string tablename, bool retryauth, bool bIncludeDisplayValue)
        {
            string sRetMessage = string.Empty;

            /* build the URL to get the table schema */
            string URL = tablename + ".do?SCHEMA";

            try
            {
                FileHelper.WriteToLogHelper("Request to SNOW Server : " + URL, LogSubjects.REST, LogHelperType.Debug);

                // The flags differ from the table calls: true for the second argument and false
                // for the API path.
                HttpResponseMessage oResponse = _snowHttpClient.GetHttpResponse(URL, true, false);
                if (oResponse.StatusCode == HttpStatusCode.Unauthorized && !retryauth)
                {
                    _snowHttpClient.GetServiceNowOathToken();
                    return MakeTableSchema(tablename, true, bIncludeDisplayValue);
                }

                string sXML = oResponse.Content.ReadAsStringAsync().Result;

                FileHelper.WriteToLogHelper("Response xml from SNOW Server : " + sXML, LogSubjects.REST, LogHelperType.Debug);
                if (oResponse.IsSuccessStatusCode)
                {
                    sXML = sXML.RemoveInvalidXmlChars();

                    // The XSD builder rethrows its failures, so they land in the catch below and
                    // this method returns an empty string.
                    sRetMessage = oResponse.IsSuccessStatusCode ? CreatingXSDFromXMLDetails(sXML, tablename, bIncludeDisplayValue) : sXML;
                }
                else
                {
                    // Status failures are recorded in sErrorMessage and also returned as an empty
                    // string.
                    sErrorMessage = string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWCLIENTERROR_HTTPRESPONSEMSG), sXML);
                    sErrorMessage += " Reason : " + oResponse.ReasonPhrase;

                    FileHelper.WriteToLogHelper(sErrorMessage, LogSubjects.REST, LogHelperType.Info);
                }
            }
            catch (Exception ex)
            {
                // TLS certificate failures also get a user-facing log entry; every exception is
                // logged at debug level and swallowed.
                if (ex.HasInnerExceptionOfType(typeof(AuthenticationException)))
                {
                    _sErrorMessage = BriritorServiceNowConstants.SNOWCLIENTERROR_CERTIFICATERROR;
                    FileHelper.WriteLogs(_sErrorMessage, _LogWriter, AlfaLogEntryType.INFO);
                }

                FileHelper.WriteToLogHelper("Response from SNOW Server error : " + ex.GetCombinedMessageFromAllExceptions(), LogSubjects.REST, LogHelperType.Debug);
            }

            FileHelper.WriteToLogHelper("Response from SNOW Server : " + sRetMessage, LogSubjects.REST, LogHelperType.Debug);
            return sRetMessage;
        }

        /// <summary>
        /// Converts the table's SCHEMA reply into an XSD with one root element named after the
        /// table and a sequence of simple-typed children. It records each column in
        /// _AllColumnDetails. Any failure is rethrown as a plain Exception carrying the combined
        /// message.
        /// </summary>
        private string CreatingXSDFromXMLDetails(string schemaxml, string tablename, bool bIncludeDisplayValue)
        {
            XmlSchemaSequence? XSSequence;

            string xsdContent = string.Empty;
            // Reset before parsing, so after a failure the list holds only the columns handled
            // before the error.
            _AllColumnDetails = new List<ColumnDetail>();

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(schemaxml);

                /* Get the error node */
                string sError = GetNodeFromXML(schemaxml, "error");

                // ServiceNow's error text is returned instead of an XSD, and CreateTableSchema
                // saves it as the xml file.
                if (!string.IsNullOrWhiteSpace(sError))
                {
                    return sError;
                }

                /* get all the elements */
                XmlNodeList? xmllist = xDoc.SelectNodes("/" + tablename + "/element");

                if (xmllist == null)
                {
                    return xsdContent;
                }

                /* Prepare the schemar root element */
                XmlSchema xs = new XmlSchema();
                XmlSchemaElement root = new XmlSchemaElement();
                root.Name = tablename;
                XmlSchemaComplexType table = new XmlSchemaComplexType();
                root.SchemaType = table;

                /* start processing the list */
                XSSequence = new XmlSchemaSequence();
                foreach (object objXMLNode in xmllist)
                {
                    XmlNode? objSubXMLNode = objXMLNode as XmlNode;
                    if (objSubXMLNode == null)
                    {
                        continue;
                    }
                    // One schema node can produce several columns; GetColmnInfo decides how many
                    // from the display value setting.
                    GetColmnInfo(objSubXMLNode, bIncludeDisplayValue).ForEach(item =>
                    {
                        XmlSchemaElement child = new XmlSchemaElement();

                        child.Name = item.ColName;
                        XmlSchemaSimpleType schematype = new XmlSchemaSimpleType();
                        XmlSchemaSimpleTypeRestriction schemarest = new XmlSchemaSimpleTypeRestriction();
                        // ColType must be an XSD built-in type name, otherwise Compile below
                        // raises an XmlSchemaException.
                        schemarest.BaseTypeName = new XmlQualifiedName(item.ColType, "http://www.w3.org/2001/XMLSchema");

                        XmlSchemaMaxLengthFacet facetlen = new XmlSchemaMaxLengthFacet();
                        facetlen.Value = item.ColSize.ToString();
                        // A maxLength facet is added only for positive sizes; for example size 40
                        // gives maxLength 40, and size 0 leaves the column unbounded.
                        if (item.ColSize > 0)
                        {
                            schemarest.Facets.Add(facetlen);
                        }
                        schematype.Content = schemarest;
                        child.SchemaType = schematype;
                        XSSequence.Items.Add(child);

                        _AllColumnDetails.Add(new ColumnDetail(item.ColName, item.ColType, item.ColSize));
                    });
                }

                /* add the parts to schema */
                table.Particle = XSSequence;
                xs.Items.Add(root);

                /* compile the schema */
                XmlSchemaSet xss = new XmlSchemaSet();
                xss.Add(xs);
                // Compiling checks the type names and facets before anything is written.
                xss.Compile();

                // The set holds only the schema added above, so xsdContent ends up as that
                // schema's text.
                foreach (XmlSchema schema in xss.Schemas())
                {
                    MemoryStream upMemStream = new MemoryStream();
                    using (XmlWriter upXwrtr = XmlWriter.Create(upMemStream, new XmlWriterSettings { Encoding = System.Text.Encoding.UTF8 }))
                    {
                        schema.Write(upXwrtr);
                    }
                    xsdContent = FileHelper.GetStringFromStream(upMemStream);
                }
            }
            catch (Exception ex)
            {
                sErrorMessage = ex.GetCombinedMessageFromAllExceptions();
                // An exact type check, so subclasses of XmlSchemaException get no DataTypeMappings
                // hint.
                if (ex.GetType() == typeof(XmlSchemaException))
                {
                    sErrorMessage = string.Format(ExtensionsTr.Translate(" Please validate XML element DataTypeMappings in the XML object ServiceNowDataConnectivity. {0}"), sErrorMessage);
                }

                throw new Exception(sErrorMessage);
            }
            return xsdContent;
        }

        /// <summary>
        /// Flattens one record's fields into output elements named after the listed attributes. For
        /// a field x, x and x_IV take the value child and x_DV takes the display_value child.
        /// Fields with no value child use their own text for all three.
        /// </summary>
        private List<XNode> SplitUpNodes(IEnumerable<XNode> enumerable, List<string> lstAttributeNames)
        {
            List<XNode> iNodeList = new();
            foreach (XNode item in enumerable)
            {
                if (item == null) continue;
                // The direct cast assumes every node in the record is an element.
                XElement? xElement = (XElement)item;
                string? sKeyName = xElement.Name.LocalName ?? "";
                XNode? xNode = null;
                string? sNodeValue = string.Empty;

                // For example, state holding display_value New and value 1, with attributes
                // [state, state_DV], yields elements state=1 and state_DV=New.
                if (lstAttributeNames.Contains(sKeyName))
                {
                    sNodeValue = xElement.Element("value") != null ? xElement.Element("value")?.Value : xElement.Value;
                    xNode = new XElement(sKeyName, sNodeValue);
                    iNodeList.Add(xNode);
                }

                sKeyName = xElement.Name.LocalName + "_DV";
                if (lstAttributeNames.Contains(sKeyName))
                {
                    // The value child is tested here too, so a field that has value but no
                    // display_value child comes out with an empty element.
                    sNodeValue = xElement.Element("value") != null ? xElement.Element("display_value")?.Value : xElement.Value;
                    xNode = new XElement(sKeyName, sNodeValue);
                    iNodeList.Add(xNode);
                }

                sKeyName = xElement.Name.LocalName + "_IV";
                if (lstAttributeNames.Contains(sKeyName))
                {
                    sNodeValue = xElement.Element("value") != null ? xElement.Element("value")?.Value : xElement.Value;
                    xNode = new XElement(sKeyName, sNodeValue);
                    iNodeList.Add(xNode);
                }
            }
            return iNodeList;
        }

        /// <summary>
        /// Accepts the data with different values and construct the REST api call String
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="pagesize"></param>
        /// <param name="offset"></param>
        /// <param name="retryauth"></param>
        /// <returns></returns>
        private HttpResponseMessage MakeTableCall(string tablename, int pagesize, int offset, bool retryauth, bool bAppJson, bool bUseAPIPath, bool IncludeDisplayValue = true)
        {
            HttpResponseMessage? oHttpResponse = null;

            string URL = "/table/" + tablename;
            // All makes ServiceNow return each field as a pair of value and display_value, which
            // the SplitUp methods depend on; false returns raw values only.
            string displayval = IncludeDisplayValue ? "All" : "false";
            URL += "?sysparm_exclude_reference_link=true"
                + "&sysparm_display_value=" + displayval;

            URL += "&sysparm_limit=" + pagesize.ToString();
            URL += "&sysparm_offset=" + offset.ToString();


            // Limits the returned fields to the inherited column list when it has entries;
            // otherwise every field comes back.
            if (_lstColumnNames != null)
            {
                if (_lstColumnNames?.Count > 0)
                {
                    URL += "&sysparm_fields=" + string.Join(",", _lstColumnNames);
                }
            }

            /* if differential load df_attrex3 has values call servce now api in a otherway */
            if (!string.IsNullOrWhiteSpace(sNetChangeDate))
            {
                URL += "&sysparm_query=" + sNetChangeDate;
            }

            try
            {
                FileHelper.WriteToLogHelper("Request to SNOW Server : " + URL, LogSubjects.REST, LogHelperType.Debug);

                oHttpResponse = _snowHttpClient.GetHttpResponse(URL, bAppJson, bUseAPIPath);
                // One refresh and retry per call; the recursive call passes retryauth true so a
                // second 401 is returned as is.
                if (oHttpResponse.StatusCode == HttpStatusCode.Unauthorized && !retryauth)
                {
                    _snowHttpClient.GetServiceNowOathToken();
                    oHttpResponse = MakeTableCall(tablename, pagesize, offset, true, bAppJson, bUseAPIPath, IncludeDisplayValue);
                    if (oHttpResponse == null)
                    {
                        FileHelper.WriteLogs(ExtensionsTr.Translate("Empty response received"), _LogWriter, AlfaLogEntryType.ERROR);
                        return null;
                    }
                }
                // A failed status is still returned, so callers make their own check of
                // IsSuccessStatusCode.
                if (!oHttpResponse.IsSuccessStatusCode)
                {
                    sErrorMessage = oHttpResponse.Content.ReadAsStringAsync().Result + " Reason : " + oHttpResponse.ReasonPhrase;

                    FileHelper.WriteToLogHelper(string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWCLIENTERROR_HTTPRESPONSEMSG), sErrorMessage), LogSubjects.REST, LogHelperType.Info);
                }
            }
            catch (Exception ex)
            {
                if (ex.HasInnerExceptionOfType(typeof(AuthenticationException)))
                {
                    _sErrorMessage = BriritorServiceNowConstants.SNOWCLIENTERROR_CERTIFICATERROR;
                    FileHelper.WriteLogs(_sErrorMessage, _LogWriter, AlfaLogEntryType.INFO);
                }

                FileHelper.WriteToLogHelper("Response from SNOW Server error : " + ex.GetCombinedMessageFromAllExceptions(), LogSubjects.REST, LogHelperType.Debug);
            }

            FileHelper.WriteToLogHelper($"Response from SNOW Server : {oHttpResponse}", LogSubjects.REST, LogHelperType.Debug);
            return oHttpResponse;
        }

        /// <summary>
        /// Get the total number of CI's are available in ServiceNo
        /// </summary>
        public void GetMultiCallStatus(EntryInfo iEntry)
        {
            // Unlike the table calls, this passes a path that spells out /api/now and false for
            // the API path argument.
            string URL = "/api/now/stats/" + iEntry.ID + "?sysparm_count=true";

            /* if differential load df_attrex3 has values call servce now api in a otherway */
            if (!string.IsNullOrWhiteSpace(sNetChangeDate))
            {
                URL += "&sysparm_query=" + sNetChangeDate;
            }

            try
            {
                FileHelper.WriteToLogHelper("Request to SNOW Server : " + URL, LogSubjects.REST, LogHelperType.Debug);

                // XML is requested so that the count can be read with GetNodeFromXML.
                HttpResponseMessage oHttpResponse = _snowHttpClient.GetHttpResponse(URL, false, false);
                FileHelper.WriteToLogHelper($"Response from SNOW Server : {oHttpResponse}", LogSubjects.REST, LogHelperType.Debug);

                string sXML = oHttpResponse.Content.ReadAsStringAsync().Result;

                FileHelper.WriteToLogHelper("Response xml from SNOW Server : " + sXML, LogSubjects.REST, LogHelperType.Debug);
                if (oHttpResponse.IsSuccessStatusCode)
                {
                    sXML = sXML.RemoveInvalidXmlChars();

                    /* Get the count node */
                    string sTotalRecordCount = GetNodeFromXML(sXML, "count");
                    if (!string.IsNullOrWhiteSpace(sTotalRecordCount))
                    {
                        // A count node that does not parse as an int sets the field to 0, which
                        // makes GetTables stop.
                        int.TryParse(sTotalRecordCount, out lSNOWRecordCount);
                    }
                }
                else
                {
                    sErrorMessage = string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWCLIENTERROR_HTTPRESPONSEMSG), GetNodeFromXML(sXML, "error"));
                    sErrorMessage += " Reasons : " + oHttpResponse.ReasonPhrase;

                    FileHelper.WriteToLogHelper(sErrorMessage, LogSubjects.REST, LogHelperType.Info);
                }
            }
            catch (Exception ex)
            {
                if (ex.HasInnerExceptionOfType(typeof(AuthenticationException)))
                {
                    _sErrorMessage = BriritorServiceNowConstants.SNOWCLIENTERROR_CERTIFICATERROR;
                    FileHelper.WriteLogs(_sErrorMessage, _LogWriter, AlfaLogEntryType.INFO);
                }

                FileHelper.WriteToLogHelper("Response from SNOW Server error : " + ex.GetCombinedMessageFromAllExceptions(), LogSubjects.REST, LogHelperType.Debug);
            }

            FileHelper.WriteToLogHelper($"GetMultiCalStatus() set total record count as {lSNOWRecordCount}", LogSubjects.REST, LogHelperType.Debug);

        }

        /// <summary>
        /// Returns the inner XML of the first element with the given tag anywhere in the document,
        /// or an empty string. Parse failures are logged and also return empty, so callers read
        /// malformed content as having no error and no count.
        /// </summary>
        private string GetNodeFromXML(string sInputString, string sElementName)
        {
            string sValue = string.Empty;
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(sInputString);

                /* Get the error node */
                XmlNodeList? nodeList = xDoc.GetElementsByTagName(sElementName);

                if (nodeList != null && nodeList.Count > 0)
                {
                    // InnerXml keeps any nested markup and escaped characters as they are.
                    sValue = nodeList[0].InnerXml;
                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ExtensionsTr.Translate("Error while reading the ServiceNow response"), _LogWriter, AlfaLogEntryType.ERROR, ex);
            }

            return sValue;
        }

        /// <summary>
        /// Reduces a JSON page to an object holding a single key, sElementName, whose value is the
        /// page's reshaped records. It adds the page's size to iRecordCount. An empty array or a
        /// failure returns an empty string.
        /// </summary>
        private string GetNodeFromJSON(string sInputString, string sElementName, List<string> lstAttributeNames, ref int iRecordCount)
        {
            string sOutputString = string.Empty;
            try
            {
                Dictionary<string, object> keyValuePairs = (Dictionary<string, object>)JsonHelper.DeserializeToDictionary(sInputString);

                Dictionary<string, object> converts = new Dictionary<string, object>();
                List<Dictionary<string, string>>? lstRecord = new List<Dictionary<string, string>>();
                // The first top-level property is taken as the record array, whatever its name.
                object recordObject = keyValuePairs.First().Value;
                if (recordObject is JArray jArray)
                {
                    // The count is added before the empty check, so an empty page adds zero and
                    // returns an empty string.
                    iRecordCount += jArray.Count;
                    if (jArray.Count == 0)
                    {
                        return sOutputString;
                    }
                    lstRecord = SplitUpJsonNodes(jArray, lstAttributeNames);
                }
                // When the first property is not an array, the output still holds the key with an
                // empty list.
                converts.Add(sElementName, lstRecord);
                sOutputString = JsonHelper.SerializeObject(converts);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ExtensionsTr.Translate("Error while reading the ServiceNow response"), _LogWriter, AlfaLogEntryType.ERROR, ex);
            }

            return sOutputString;
        }

        /// <summary>
        /// Keeps only listed attributes from each record. Plain string fields keep their value
        /// under their own name. Paired fields map the display_value to the bare name and to
        /// name_DV, and the raw value to name_IV.
        /// </summary>
        private List<Dictionary<string, string>> SplitUpJsonNodes(JArray anJArray, List<string> lstAttributeNames)
        {
            List<Dictionary<string, string>> sOutputList = new List<Dictionary<string, string>>();

            foreach (JObject? item in anJArray)
            {
                Dictionary<string, string> sNodeValue = new Dictionary<string, string>();
                Dictionary<string, object> dictFromJSON = JsonHelper.ConverttoDictionary(item);
                foreach (var keyValuePair in dictFromJSON)
                {
                    string propertyName = keyValuePair.Key;
                    string? propertyValue = keyValuePair.Value as string;
                    // Values that are not strings are treated as value and display_value pairs and
                    // expanded below.
                    if (propertyValue != null)
                    {
                        if (lstAttributeNames.Contains(propertyName))
                        {
                            sNodeValue.Add(propertyName, propertyValue);
                        }
                    }
                    else
                    {
                        Dictionary<string, object> subDictFromJSON = JsonHelper.ConverttoDictionary(keyValuePair.Value);

                        foreach (var subkeyValue in subDictFromJSON)
                        {
                            // For example, state with display_value New and value 1, and
                            // attributes [state, state_DV, state_IV], gives state=New,
                            // state_DV=New and state_IV=1.
                            if (lstAttributeNames.Contains(propertyName) && subkeyValue.Key.Equals("display_value"))
                            {
                                sNodeValue.Add(propertyName, (string)subkeyValue.Value);
                            }
                            string DVKeyName = propertyName + "_DV";
                            if (lstAttributeNames.Contains(DVKeyName) && subkeyValue.Key.Equals("display_value"))
                            {
                                sNodeValue.Add(DVKeyName, (string)subkeyValue.Value);
                            }

                            string IVKeyName = propertyName + "_IV";
                            if (lstAttributeNames.Contains(IVKeyName) && subkeyValue.Key.Equals("value"))
                            {
                                sNodeValue.Add(IVKeyName, (string)subkeyValue.Value);
                            }
                        }
                    }
                }
                // Each record yields one dictionary, even an empty one when no attribute matched.
                sOutputList.Add(sNodeValue);
            }
            return sOutputList;
        }
        #endregion
    }
}
