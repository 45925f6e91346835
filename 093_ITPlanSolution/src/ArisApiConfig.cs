/*
 * Loads the integration settings from an XML definition and turns them into a list of
 * ArisApiConnection objects. GetConfig fetches the definition either from the context's view
 * manager, after server variables are substituted, or from a plain string. The string parser finds
 * the ArisApiConfig element and hands the reader to ReadXml(XmlReader), which reads the attributes
 * and then the child connection, class-mapping and proxy elements. In an older layout the settings
 * sit as attributes on the root; when its service attribute is present, those values move into a
 * new connection named "First" and the root fields are reset. WriteXml emits only the active flag
 * and the connections, so a saved config always uses the connection layout.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public class ArisApiConfig:IAlfaXmlSerializable
    {
        /// <summary>
        /// Element name that ReadXml(string) looks for before it hands the reader over to attribute
        /// and child parsing.
        /// </summary>
        public const string XMLTAG = "ArisApiConfig";
        public string XmlElementTag { get { return XMLTAG; } }

        /// <summary>
        /// Key used to fetch the stored definition from the view manager; it is also copied into
        /// xmlObjectName on that path.
        /// </summary>
        public const string XMLOBJNAME = "ArisApiConfig";
        
        /// <summary>
        /// WriteXml writes this only when it is true, and ReadXml starts from false, so a missing
        /// "active" attribute reads back as inactive.
        /// </summary>
        bool bActive = false;

        /// <summary>
        /// Holds a proxy read from the root element only so CreateFirstConnection can hand it to
        /// the "First" connection; ClearObsoleteValues resets it to null afterwards.
        /// </summary>
        AlfaHttpProxy proxy = null;

        public string xmlObjectName { get; set; }

        /// <summary>
        /// Empty by default, so a document in the connection layout never triggers the legacy
        /// conversion at the end of ReadXml(XmlReader).
        /// </summary>
        string service = "";
        string api = "/abs/api/";
        string authorization = "";
        int dataPortion = 100;
        int searchLimit = 100;
        string arisDB = "United Motor Group";
        string linkView = "thinclient";
        string linkItemType = "c.default";

        string auth_path = "/umc/api/tokens";
        string auth_tenant = "default";
        string auth_name = "system";
        string auth_password = "<password>";
        string auth_key = Briritorkey;

        const string Briritorkey = "MIIC3TCCAcUCAwGGmDANBgkqhkiG9w0BAQsFADBTMQswCQYDVQQGEwJERTELMAkGA1UECAwCSEUxEjAQBgNVBAcMCURhcm1zdGFkdDEUMBIGA1UECgwLU29mdHdhcmUgQUcxDTALBgNVBAsMBEFSSVMwIBcNMTYwNDA3MTAwMTU0WhgPMjExNjA0MDcxMDAxNTRaMIGVMQswCQYDVQQGEwJERTESMBAGA1UEBwwJRGFybXN0YWR0MRQwEgYDVQQKDAtTb2Z0d2FyZSBBRzEbMBkGA1UECwwSUHJvZHVjdCBNYW5hZ2VtZW50MRswGQYDVQQDDBJ3d3cuU29mdHdhcmVBRy5jb20xIjAgBgkqhkiG9w0BCQEWE2luZm9Ac29mdHdhcmVhZy5jb20wgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAPVnUR/ZBF4GUJqJ8IKhPPfvn5zaqMRPP69Lghs40DTHvwDqlTeYCDpTZRbVYFTf4CSGZAQotbbL6156f++FpgK2Im7IP7NOlVNKBEiPqWu4sIRpP9OOd0MVcPlAuHdTTVs2emIKNDMfYGVsU8flzTn3Etuu4aOJbnqPlAtGSiZFAgMBAAEwDQYJKoZIhvcNAQELBQADggEBAD5LJAPa/J31EYnYxsByq9DXTTT5MBt3RM7hWb1Shwfrqy3wIe9rrL15HyiZhHmN22sdPWx6dayhQt01ah2OXEBiqgfflNeyY+i2st2L+yqX+NmiHyQC+EdpJBuURWRVR8n/nkBPxqxVGadk0+9wLWWZZ6A7s+svIHMSVQ+8CM0Ux1TV71/6lBxMcI/4StSk02Mole2IROAtf/dDNLlCE1y9bnK2Vtiu3Eyn6hhW5DyhoqeqoPyA/lk36dpJgBrvNQm2/MyIkdrsEpSPLxqXi6FrD+ZIZK+8jBT6fXBKO9RFpMZRy56dU/QNQec57fJngcKBr9RphnMhZh2Ws7A2hJE=";

        string methodFilter = "";
        string methodFilterGuid = "";
        bool bAllowImportEmptyName = true;

        /// <summary>
        /// Filled by ApplyServerVarsToXml only on the context path of GetConfig; a config built
        /// from a string leaves all three lists empty.
        /// </summary>
        public List<string> AppliedVars { get; set; } = new List<string>();
        public List<string> NotFoundVars { get; set; } = new List<string>();
        public List<string> ErrorVars { get; set; } = new List<string>();

        AlfaStrArray languages = new AlfaStrArray();
        string methodlanguage = string.Empty;

        /// <summary>
        /// Root-level class mappings from the older layout. On conversion the same objects move
        /// into the "First" connection and this list is cleared, so later lookups here only see
        /// mappings from a document without a service attribute.
        /// </summary>
        List<ArisClassMapping> classes = new List<ArisClassMapping>();
        List<ArisApiConnection> connections = new List<ArisApiConnection>();

        /// <summary>
        /// Private, so instances come only from the two GetConfig factories, and each of them
        /// parses right after construction.
        /// </summary>
        private ArisApiConfig() { }

        public bool IsActive
        {
            get { return bActive; }
            set { bActive = value; }
        }

        public List<ArisApiConnection> Connections
        {
            get { return connections; }
        }

        /// <summary>
        /// Matches with ==, which is case-sensitive, and returns the first connection with that
        /// name, or null when none matches.
        /// </summary>
        public ArisApiConnection FindConnection(string aName)
        {
            return connections.Find(x => x.Name == aName);
        }
        /// <summary>
        /// Builds a new array on each call, listing names in the order of the connections list,
        /// duplicates included.
        /// </summary>
        public AlfaStrArray GetConnectionNames()
        {
            AlfaStrArray arr = new AlfaStrArray();
            foreach (ArisApiConnection o in connections)
                arr.Add(o.Name);
            return arr;
        }

        public static ArisApiConfig GetConfig(IAlfaContext aCntx)
        {
            ArisApiConfig item = new ArisApiConfig();
            item.ReadXml(aCntx);
            return item;
        }

        public static ArisApiConfig GetConfig(string aDefString)
        {
            ArisApiConfig item = new ArisApiConfig();
            item.ReadXml(aDefString);
            return item;
        }

        void ReadXml(IAlfaContext aCntx)
        {
            xmlObjectName = ArisApiConfig.XMLOBJNAME;
            // A missing or empty definition returns early, leaving a config with defaults, no
            // connections and IsActive false.
            AlfaXmlObject aoXML = aCntx.ModelSource.ViewManager.GetXmlObjectDef(ArisApiConfig.XMLOBJNAME);
            if (aoXML == null || aoXML.XmlDef == "")
                return;

            // Server variables are substituted into the raw XML before parsing; the three lists
            // record which names were applied, not found or failed.
            string appliedXml = aCntx.ModelSource.ApplyServerVarsToXml(aoXML.XmlDef, AppliedVars, NotFoundVars, ErrorVars, false);
            ReadXml(appliedXml);
        }

        void ReadXml(String aDef)
        {
            // An empty definition keeps every field at its initializer value.
            if (aDef == "")
                return;

            XmlTextReader reader = null;
            StringReader stringReader = null;

            try
            {
                stringReader = new StringReader(aDef);
                reader = new XmlTextReader(stringReader);

                // Scans nodes until it meets the ArisApiConfig start tag; ReadXml(XmlReader) then
                // consumes the rest of the document, so Read returns false and the loop ends.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == XMLTAG)
                            {
                                ReadXml(reader);
                            }
                            break;

                        // If a closing tag is reached before any ArisApiConfig element, the scan
                        // stops and the config keeps its defaults.
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // Both readers are closed even when parsing throws, so the exception propagates
                // without leaving them open.
                if (stringReader != null)
                    stringReader.Close();
                if (reader != null)
                    reader.Close();
            }
        }

        public void ReadXml(XmlReader reader)
        {
            // Unknown attributes fall through the switch and are ignored; a missing attribute
            // keeps the field's current value.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "active":
                        // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other
                        // value throws, and unlike import_empty_name this case has no catch.
                        bActive=XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "service":
                        service = reader.Value;
                        break;
                    case "api":
                        api = reader.Value;
                        break;
                    case "authorization":
                        authorization = reader.Value;
                        break;
                    case "aris_db":
                        arisDB = reader.Value;
                        break;
                    case "link_view":
                        linkView = reader.Value;
                        break;
                    case "link_itemtype":
                        linkItemType = reader.Value;
                        break;
                    case "auth_path":
                        auth_path = reader.Value;
                        break;
                    case "auth_tenant":
                        auth_tenant = reader.Value;
                        break;
                    case "auth_name":
                        auth_name = reader.Value;
                        break;
                    case "auth_password":
                        auth_password = reader.Value;
                        break;
                    case "auth_key":
                        auth_key = reader.Value;
                        break;
                    case "method_filter":
                        methodFilter = reader.Value;
                        break;
                    case "method_filter_guid":
                        methodFilterGuid = reader.Value;
                        break;

                    case "languages":
                        // Splits the attribute on commas into a new array, replacing the previous
                        // one rather than adding to it.
                        languages = new AlfaStrArray(reader.Value, ',');
                        break;
                    case "methodlanguage":
                        methodlanguage = reader.Value;
                        break;
                    // Example: "250" sets 250; "0" or "-5" parse and are then replaced by 100;
                    // "abc" makes int.Parse throw, which is swallowed, so the previous value
                    // stays.
                    case "data_portion":
                        try
                        {
                            dataPortion = int.Parse(reader.Value);

                            if (dataPortion <= 0)
                                dataPortion = 100;

                        }
                        catch { }
                        break;
                    case "search_limit":
                        try
                        {
                            searchLimit = int.Parse(reader.Value);

                            if (searchLimit <= 0)
                                searchLimit = 100;
                        }
                        catch { }
                        break;
                    case "import_empty_name":
                        try
                        {
                            bAllowImportEmptyName=XmlConvert.ToBoolean(reader.Value);
                        }
                        catch { };
                        break;
                }
            }

            // Returns the reader from the last attribute to the element node, which IsEmptyElement
            // needs in order to report on the element itself.
            reader.MoveToElement();

            // A self-closing element has no children and returns here, before the legacy check
            // below, so its attributes never produce a connection.
            if (reader.IsEmptyElement)
                return;

            // This loop has no end-tag exit; it handles matching child elements and keeps reading
            // until the reader has no more nodes.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == ArisApiConnection.XMLTAG)
                    {
                        ArisApiConnection item = new ArisApiConnection();
                        item.ReadXml(reader);
                        connections.Add(item);
                        continue;
                    }
                    if (reader.Name == ArisClassMapping.XMLTAG)
                    {
                        ArisClassMapping item = new ArisClassMapping();
                        item.ReadXml(reader);
                        classes.Add(item);
                        continue;
                    }
                    // When several proxy elements appear, each replaces the last, so the final one
                    // is the one kept.
                    if (reader.Name == AlfaHttpProxy.Tag)
                    {
                        AlfaHttpProxy item = new AlfaHttpProxy();
                        item.ReadXml(reader);
                        proxy = item;
                        continue;
                    }
                }
            }

            // A non-empty service marks the older layout, whose root attributes are converted into
            // a connection.
            if(service!="")//alter Zustand
            {
                CreateFirstConnection();
            }
        }

        /// <summary>
        /// Only the active flag and the connections are written; the root-level legacy fields are
        /// never serialized, so a saved file reloads without conversion.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(ArisApiConfig.XMLTAG);

            if (bActive)
                writer.WriteAttributeString("active", XmlConvert.ToString(bActive));

            for (int i = 0; i < connections.Count; i++)
                connections[i].WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Copies every root-level value into a new connection named "First" and then resets the
        /// root fields, so the same settings are not held in two places.
        /// </summary>
        void CreateFirstConnection()
        {
            ArisApiConnection con = new ArisApiConnection();
            connections.Add(con);

            con.Name = "First";

            // The proxy reference is handed over, not duplicated; the connection keeps it after
            // ClearObsoleteValues nulls the root field.
            con.Proxy = proxy;

            con.Service = service;
            con.Api = api;
            con.ArisDB = arisDB;
            con.Authorization = authorization;

            con.Auth_Path = auth_path;
            con.Auth_Name = auth_name;
            con.Auth_Tenant = auth_tenant;
            con.Auth_Password = auth_password;
            con.Auth_Key = auth_key;

            con.Languages.Set(languages);
            con.Methodlanguage = methodlanguage;
            con.DataPortion = dataPortion;
            con.SearchLimit = searchLimit;

            con.LinkView = linkView;
            con.LinkItemType = linkItemType;

            con.MethodFilter = methodFilter;
            con.MethodFilterGuid = methodFilterGuid;
            con.AllowImportEmptyName = bAllowImportEmptyName;

            // The mapping objects themselves are added, so clearing the classes list afterwards
            // leaves them held by the connection.
            foreach(ArisClassMapping o in classes)
                con.Classes.Add(o);

            ClearObsoleteValues();
        }

        /// <summary>
        /// Resets the legacy fields after conversion. dataPortion becomes 50 and searchLimit 300,
        /// which differ from the field initializers of 100.
        /// </summary>
        void ClearObsoleteValues()
        {
            proxy = null;

            service = "";
            api = "";
            arisDB = "";
            authorization = "";

            auth_path = "";
            auth_name = "";
            auth_tenant = "";
            auth_password = "";
            auth_key = "";

            languages.Clear();
            methodlanguage = string.Empty;
            dataPortion = 50;
            searchLimit = 300;

            linkView = "";
            linkItemType = "";

            methodFilter = "";
            methodFilterGuid = "";
            bAllowImportEmptyName = true;
            classes.Clear();
        }


        /// <summary>
        /// Tries an exact case-insensitive match first, then retries with the text before the first
        /// colon. Example: "Server:Linux" with a mapping named "server" fails the first pass and
        /// matches "Server" on the second; without a colon the second pass is skipped and the
        /// result is null.
        /// </summary>
        public ArisClassMapping FindClassMappingByName(string aName)
        {
            for (int i = 0; i < classes.Count; i++)
            {
                if (classes[i].ClassName.Equals(aName, System.StringComparison.InvariantCultureIgnoreCase))
                    return classes[i];
            }

            int pos = aName.IndexOf(":");
            if (pos != -1)
            {
                aName = aName.Substring(0, pos);
                for (int i = 0; i < classes.Count; i++)
                {
                    if (classes[i].ClassName.Equals(aName, System.StringComparison.InvariantCultureIgnoreCase))
                        return classes[i];
                }
            }

            return null;
        }

    }
}
