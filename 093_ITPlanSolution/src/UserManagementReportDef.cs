/*
 * Holds a query string and its instructions, and converts them to and from XML as attributes of a
 * single UserManagementReportDef element. GetDefAsString has WriteXml write that element into a
 * UTF-8 memory stream and then reads the stream back as text. The public ReadXml(string) does the
 * reverse: it scans the text for the element and hands the positioned reader to the private
 * ReadXml, which copies matching attributes into the two fields. Unknown attributes are ignored,
 * and a field keeps its previous value when its attribute is absent.
 */
using System.Text;
using System.Xml;
using System.IO;

using QuanoLix;








namespace ITPlanSolution
{
    /// <summary>
    /// Def for user management report
    /// Serialize a custom Alfa entity
    /// </summary>
    public class UserManagementReportDef
    {
        /// <summary>
        /// Element name that WriteXml emits and that both ReadXml overloads match on, so changing
        /// it breaks reading of previously stored definitions.
        /// </summary>
        public const string XMLTAG = "UserManagementReportDef";
        public const string RowRefPseudoColName = "Row Reference";

        private string query = "";
        private string queryInstructions = "";

        public UserManagementReportDef() {
        }

        public string Query {
            get { return query; }
            set { query = value; }
        }

        public string QueryInstructions {
            get { return queryInstructions; }
            set { queryInstructions = value; }
        }

        /// <summary>
        /// on client side this string is sent to server
        /// on server side this string is received
        /// </summary>
        /// <returns></returns>
        public string GetDefAsString() {
            MemoryStream ms = null;
            try {
                ms = new MemoryStream();
                AlfaXmlWriter writer = new AlfaXmlWriter(ms, System.Text.Encoding.UTF8);
                WriteXml(writer);
                writer.Flush();
                // Rewind after flushing; without this ReadToEnd would start at the end of the
                // stream and return an empty string.
                ms.Position = 0;
                return new StreamReader(ms, System.Text.Encoding.UTF8).ReadToEnd();
            }
            finally {
                if (ms != null) {
                    ms.Close();
                }
            }
        }

        public void ReadXml(string anXml) {
            // Empty input leaves Query and QueryInstructions unchanged.
            if (anXml == "") {
                return;
            }

            MemoryStream ms = null;
            XmlTextReader reader = null;
            try {
                ms = new MemoryStream();
                // The text is copied into a memory stream so XmlTextReader can parse it; the Flush
                // and the rewind are both needed before the reader starts.
                StreamWriter sw = new StreamWriter(ms);
                sw.Write(anXml);
                sw.Flush();
                ms.Position = 0;

                reader = new XmlTextReader(ms);
                while (reader.Read()) {
                    switch (reader.NodeType) {
                        case XmlNodeType.Element:
                            if (reader.Name == UserManagementReportDef.XMLTAG) {
                                ReadXml(reader);
                            }

                            break;

                        // Any end element stops the scan, so a matching element that appears after
                        // some other closed element is never reached.
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally {
                if (ms != null) {
                    ms.Close();
                }
            }
        }

        private void ReadXml(System.Xml.XmlTextReader reader) {
            // Each attribute is visited by index; only the two known names are copied, and any
            // other attribute is ignored.
            for (int i = 0; i < reader.AttributeCount; i++) {
                reader.MoveToAttribute(i);

                switch (reader.Name) {
                    case "Query":
                        query = reader.Value;
                        break;
                    case "QueryInstructions":
                        queryInstructions = reader.Value;
                        break;
                }
            }

            // Returns the reader from the last attribute to the element itself, so IsEmptyElement
            // reports on the element.
            reader.MoveToElement();
            if (reader.IsEmptyElement) {
                return;
            }
            // Skips child content up to the matching end tag and leaves the reader there, so the
            // caller's next Read continues after this element.
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == UserManagementReportDef.XMLTAG) {
                    break;
                }
            }
        }

        /// <summary>
        /// Both attributes are written on every call, even when empty, so a round trip through
        /// ReadXml reproduces empty values rather than keeping old ones.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter) {
            xmlWriter.WriteStartElement(UserManagementReportDef.XMLTAG);

            xmlWriter.WriteAttributeString("Query", query);
            xmlWriter.WriteAttributeString("QueryInstructions", queryInstructions);

            xmlWriter.WriteEndElement();
        }
    }
}
