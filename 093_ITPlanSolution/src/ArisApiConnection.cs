/*
 * Holds one connection's settings (service address and API path, authentication values, paging and
 * timeout limits, language and method-filter options, versioning state and class mappings) and
 * reads and writes them as an ArisApiConnection XML element. ReadXml takes attributes, keeps or
 * restores a fallback value when a number is malformed or not positive, then collects
 * ArisClassMapping children and an optional proxy until the element's end tag. WriteXml writes
 * most fields back but leaves out the optional ones whose value is empty or at its default or
 * sentinel. The copy constructor duplicates the class mappings but shares the proxy, and
 * UpdateByDBINfo overlays database details from an ArisApiDBInfo.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public class ArisApiConnection
    {
        public const string XMLTAG = "ArisApiConnection";

        /// <summary>
        /// The name is the key that ArisApiConfig.FindConnection compares with ==, and it is always
        /// written as the "name" attribute.
        /// </summary>
        string name = "";

        /// <summary>
        /// Null means no proxy element is written by WriteXml; ReadXml sets it only when a proxy
        /// child element is present.
        /// </summary>
        AlfaHttpProxy proxy = null; 

        string service = "http://arisserver.example";
        string api = "/abs/api/";
        string authorization = "";
        string arisDB = "United Motor Group";
        string linkView = "thinclient";
        string linkItemType = "c.default";

        string auth_path = "/umc/api/tokens";
        string auth_tenant = "default";
        string auth_name = "system";
        string auth_password = "<password>";
        /// <summary>
        /// Starts as the built-in constant; WriteXml omits the attribute while the value still
        /// equals it, so a reload restores it through this initializer.
        /// </summary>
        string auth_key = Briritorkey;

        const string Briritorkey = "MIIC3TCCAcUCAwGGmDANBgkqhkiG9w0BAQsFADBTMQswCQYDVQQGEwJERTELMAkGA1UECAwCSEUxEjAQBgNVBAcMCURhcm1zdGFkdDEUMBIGA1UECgwLU29mdHdhcmUgQUcxDTALBgNVBAsMBEFSSVMwIBcNMTYwNDA3MTAwMTU0WhgPMjExNjA0MDcxMDAxNTRaMIGVMQswCQYDVQQGEwJERTESMBAGA1UEBwwJRGFybXN0YWR0MRQwEgYDVQQKDAtTb2Z0d2FyZSBBRzEbMBkGA1UECwwSUHJvZHVjdCBNYW5hZ2VtZW50MRswGQYDVQQDDBJ3d3cuU29mdHdhcmVBRy5jb20xIjAgBgkqhkiG9w0BCQEWE2luZm9Ac29mdHdhcmVhZy5jb20wgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAPVnUR/ZBF4GUJqJ8IKhPPfvn5zaqMRPP69Lghs40DTHvwDqlTeYCDpTZRbVYFTf4CSGZAQotbbL6156f++FpgK2Im7IP7NOlVNKBEiPqWu4sIRpP9OOd0MVcPlAuHdTTVs2emIKNDMfYGVsU8flzTn3Etuu4aOJbnqPlAtGSiZFAgMBAAEwDQYJKoZIhvcNAQELBQADggEBAD5LJAPa/J31EYnYxsByq9DXTTT5MBt3RM7hWb1Shwfrqy3wIe9rrL15HyiZhHmN22sdPWx6dayhQt01ah2OXEBiqgfflNeyY+i2st2L+yqX+NmiHyQC+EdpJBuURWRVR8n/nkBPxqxVGadk0+9wLWWZZ6A7s+svIHMSVQ+8CM0Ux1TV71/6lBxMcI/4StSk02Mole2IROAtf/dDNLlCE1y9bnK2Vtiu3Eyn6hhW5DyhoqeqoPyA/lk36dpJgBrvNQm2/MyIkdrsEpSPLxqXi6FrD+ZIZK+8jBT6fXBKO9RFpMZRy56dU/QNQec57fJngcKBr9RphnMhZh2Ws7A2hJE=";

        AlfaStrArray languages = new AlfaStrArray();
        string methodlanguage = string.Empty;

        string methodFilter = "";
        string methodFilterGuid = "";
        bool bAllowImportEmptyName = true;
        /// <summary>
        /// 30 and 200 are also the values ReadXml puts back when the parsed timeout or buffer_size
        /// is zero or negative.
        /// </summary>
        int timeout = 30;
        int bufferSize = 200;

        string certificatePath = "";

        /// <summary>
        /// Always written; ReadXml passes the attribute through VState.ToValidState, so anything
        /// unrecognised becomes Workspace.
        /// </summary>
        string versioningState = VState.Workspace;

        /// <summary>
        /// int.MinValue is the "no number" sentinel: WriteXml skips change_list_number while it
        /// holds this value.
        /// </summary>
        int changeListNumber = int.MinValue;
        /// <summary>
        /// Not read from or written to XML; it survives only through the copy constructor and the
        /// property.
        /// </summary>
        bool changeListNumberConfirmed = false;
        public class VState
        {
            public const string Workspace = "Workspace";
            public const string CurrentVersion = "Current Version";
            public const string ChangeList = "Change List";

            /// <summary>
            /// Comparison is exact and case-sensitive. Example: "Current Version" is returned as
            /// is, while "current version" or an empty string becomes "Workspace".
            /// </summary>
            public static string ToValidState(string aState)
            {
                if (aState == Workspace || aState == CurrentVersion || aState == ChangeList)
                    return aState;
                return Workspace;
            }
        }

        public string VersioningState
        {
            get { return versioningState; }
            // The setter stores the value unchecked; only the XML path normalizes it through
            // ToValidState.
            set { versioningState = value;}
        }
        public int ChangeListNumber
        {
            get { return changeListNumber; }
            set { changeListNumber = value;}
        }
        public bool ChangeListNumberConfirmed
        {
            get { return changeListNumberConfirmed; }
            set { changeListNumberConfirmed = value; }
        }


        public string CertificatePath
        {
            get { return certificatePath; }
            set { certificatePath = value; }
        }

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public int BufferSize
        {
            get { return bufferSize; }
            set { bufferSize = value; } 
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public AlfaHttpProxy Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }

        public string Service 
        { 
            get { return service; }
            set { service = value; }
        }
        public string Api
        { 
            get { return api; }
            set { api = value; }
        }
        public string ArisDB
        {
            get { return arisDB; }
            set { arisDB = value; }
        }
        public string Authorization
        { 
            get { return authorization; }
            set { authorization = value; }
        }
        public string Auth_Path { 
            get { return auth_path; }
            set { auth_path = value; }
        }
        public string Auth_Name
        { 
            get { return auth_name; }
            set { auth_name = value; }
        }
        public string Auth_Tenant
        { 
            get { return auth_tenant; }
            set { auth_tenant = value; }
        }
        public string Auth_Password { 
            get { return auth_password; }
            set { auth_password = value; }
        }
        public string Auth_Key
        {
            get { return auth_key; }
            set { auth_key = value; }
        }
        /// <summary>
        /// There is no setter, but ReadXml assigns a new array when it reads "languages", so an
        /// array fetched before that call is no longer the one the connection uses.
        /// </summary>
        public AlfaStrArray Languages { get { return languages; } }
        public string Methodlanguage
        {
            get { return methodlanguage; }
            set { methodlanguage = value; }
        }

        /// <summary>
        /// Rows per request and search result cap; ReadXml turns zero or negative values into 100,
        /// while the setters accept any value.
        /// </summary>
        int dataPortion = 100;
        int searchLimit = 100;

        public int DataPortion
        { 
            get { return dataPortion; }
            set { dataPortion = value; }
        }

        public int SearchLimit
        {
            get { return searchLimit; }
            set { searchLimit = value; }
        }

        public string LinkView
        { 
            get { return linkView; }
            set { linkView = value; }
        }

        public string LinkItemType
        { 
            get { return linkItemType; }
            set { linkItemType = value; }
        }

        public string MethodFilter
        {
            get { return methodFilter; }
            set { methodFilter = value; }
        }

        public string MethodFilterGuid
        {
            get { return methodFilterGuid; }
            set { methodFilterGuid = value; }
        }

        public bool AllowImportEmptyName
        {
            get { return bAllowImportEmptyName; }
            set { bAllowImportEmptyName = value; }
        }


        List<ArisClassMapping> classes = new List<ArisClassMapping>();

        public List<ArisClassMapping> Classes
        {
            get { return classes; }
        }

        public ArisApiConnection() { }

        /// <summary>
        /// Produces an independent copy of the settings and mappings. The proxy is shared by
        /// reference and the languages are taken over through Set.
        /// </summary>
        public ArisApiConnection(ArisApiConnection aCon)
        {
            name = aCon.Name;

            proxy = aCon.Proxy;

            service = aCon.Service;
            api = aCon.api;
            arisDB = aCon.arisDB;
            authorization = aCon.authorization;

            auth_path = aCon.auth_path;
            auth_name = aCon.auth_name;
            auth_tenant = aCon.auth_tenant;
            auth_password = aCon.auth_password;
            auth_key = aCon.auth_key;

            // The copy keeps its own array instance and copies the source entries into it with
            // Set.
            languages.Set(aCon.languages);
            methodlanguage = aCon.methodlanguage;

            dataPortion = aCon.dataPortion;
            searchLimit = aCon.searchLimit;

            linkView = aCon.linkView;
            linkItemType = aCon.linkItemType;

            methodFilter = aCon.methodFilter;
            methodFilterGuid = aCon.methodFilterGuid;

            bAllowImportEmptyName = aCon.bAllowImportEmptyName;
            timeout = aCon.timeout;
            bufferSize = aCon.bufferSize;
            certificatePath = aCon.certificatePath;

            versioningState = aCon.versioningState;
            changeListNumber = aCon.changeListNumber;
            changeListNumberConfirmed = aCon.ChangeListNumberConfirmed;

            overwritePrimaryLanguageAs = aCon.overwritePrimaryLanguageAs;
            // Each mapping is rebuilt with its copy constructor, so the copy's list and mapping
            // objects are new and edits to them do not reach the source connection.
            foreach (ArisClassMapping o in aCon.classes)
            {
                classes.Add(new ArisClassMapping(o));
            }
        }

        /// <summary>
        /// Written only when it is non-empty, so an absent attribute reloads as "".
        /// </summary>
        string overwritePrimaryLanguageAs = "";
        public string OverwritePrimaryLanguageAs
        {
            get { return overwritePrimaryLanguageAs; }
            set { overwritePrimaryLanguageAs = value; }
        }

        /// <summary>
        /// Reads attributes first, then the child elements. Fields with no attribute keep their
        /// current values, so reading into a new instance leaves the initializer defaults in place.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "name":
                        name = reader.Value;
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
                    case "overwrite_primary_language_as":
                        overwritePrimaryLanguageAs = reader.Value;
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
                    case "versioning_state":
                        {
                            versioningState = VState.ToValidState(reader.Value);
                        }
                        break;
                    case "change_list_number":
                        {
                            // Unlike the other numeric attributes this one has no try; a malformed
                            // or out-of-range value makes XmlConvert.ToInt32 throw out of ReadXml.
                            changeListNumber = System.Xml.XmlConvert.ToInt32(reader.Value);
                        }
                        break;

                    case "languages":
                        // Replaces the languages array with one split on commas, the reverse of
                        // ToCommaString in WriteXml.
                        languages = new AlfaStrArray(reader.Value, ',');
                        break;
                    case "methodlanguage":
                        methodlanguage = reader.Value;
                        break;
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
                            bAllowImportEmptyName = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch { };
                        break;
                    // Example: "-1" parses and is then reset to 30; "abc" throws inside the try,
                    // the exception is swallowed, and the previous timeout stays.
                    case "timeout":
                        try
                        {
                            timeout = int.Parse(reader.Value);

                            if (timeout <= 0)
                                timeout = 30;
                        }
                        catch { }
                        break;
                    case "buffer_size":
                        try
                        {
                            bufferSize = int.Parse(reader.Value);

                            if (bufferSize <= 0)
                                bufferSize = 200;
                        }
                        catch { }
                        break;
                    case "certificate_path":
                        certificatePath = reader.Value;
                        break;
                }
            }

            // MoveToElement moves back to the element node so IsEmptyElement reports on the
            // element; a self-closing element has no children and no end tag to wait for.
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return;

            // Only mapping and proxy children are read; other nodes pass through until an end tag
            // is reached.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == ArisClassMapping.XMLTAG)
                        {
                            ArisClassMapping item = new ArisClassMapping();
                            item.ReadXml(reader);
                            classes.Add(item);
                        }
                        else if (reader.Name == AlfaHttpProxy.Tag)
                        {
                            AlfaHttpProxy item = new AlfaHttpProxy();
                            item.ReadXml(reader);
                            proxy = item;
                        }
                        break;

                    // The first end tag seen here ends the parse, so each child ReadXml has to
                    // consume its own end tag. An unrecognised child element with content would
                    // end the parse at that child's closing tag.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes attributes first and then the children (mappings, then proxy), which is the order
        /// ReadXml expects.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
          
            writer.WriteAttributeString("name", name);

            writer.WriteAttributeString("service", service);
            writer.WriteAttributeString("api", api);
            writer.WriteAttributeString("authorization", authorization);
            writer.WriteAttributeString("aris_db", arisDB);
            writer.WriteAttributeString("link_view", linkView);
            writer.WriteAttributeString("link_itemtype", linkItemType);

            writer.WriteAttributeString("auth_path", auth_path);
            writer.WriteAttributeString("auth_tenant", auth_tenant);
            writer.WriteAttributeString("auth_name", auth_name);
            writer.WriteAttributeString("auth_password", auth_password);
            // Skipped while the key is still the built-in constant, so it stays out of the file.
            if(auth_key!= Briritorkey)
                writer.WriteAttributeString("auth_key", auth_key);

            writer.WriteAttributeString("method_filter", methodFilter);
            // The guid is optional; an empty one is left out and reads back as "" from the
            // initializer.
            if (methodFilterGuid != "")
                writer.WriteAttributeString("method_filter_guid", methodFilterGuid);

            writer.WriteAttributeString("languages", languages.ToCommaString());
            writer.WriteAttributeString("methodlanguage", methodlanguage); 

            writer.WriteAttributeString("data_portion", XmlConvert.ToString(dataPortion));
            writer.WriteAttributeString("search_limit", XmlConvert.ToString(searchLimit));
            writer.WriteAttributeString("import_empty_name", XmlConvert.ToString(bAllowImportEmptyName));
            writer.WriteAttributeString("timeout", XmlConvert.ToString(timeout));
            writer.WriteAttributeString("buffer_size", XmlConvert.ToString(bufferSize));

            if (!string.IsNullOrEmpty(certificatePath))
                writer.WriteAttributeString("certificate_path", certificatePath);

            writer.WriteAttributeString("versioning_state", versioningState);
            // Written only when a real number is set; otherwise a reload keeps the int.MinValue
            // sentinel.
            if (changeListNumber != int.MinValue)
                writer.WriteAttributeString("change_list_number",
                    System.Xml.XmlConvert.ToString(changeListNumber));

            if (!string.IsNullOrEmpty(overwritePrimaryLanguageAs))
                writer.WriteAttributeString("overwrite_primary_language_as", overwritePrimaryLanguageAs);

            for (int i = 0; i < classes.Count; i++)
                classes[i].WriteXml(writer);

            if(proxy!=null)
                proxy.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Same two-pass lookup as ArisApiConfig.FindClassMappingByName, but a null name returns
        /// null at once instead of reaching IndexOf. Example: "App:Web" matches a mapping "App" on
        /// the second pass.
        /// </summary>
        public  ArisClassMapping FindClassMappingByName(string aName)
        {
            if (aName == null)
                return null;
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

        /// <summary>
        /// Overlays values from the DB info; a null argument changes nothing.
        /// </summary>
        public void UpdateByDBINfo(ArisApiDBInfo aDBInfo)
        {
            if (aDBInfo != null)
            {
                // Empty strings in the DB info leave the current database and tenant unchanged.
                if (aDBInfo.Database != "")
                    arisDB = aDBInfo.Database;
                if (aDBInfo.Tenant != "")
                    auth_tenant = aDBInfo.Tenant;

                // A new filter clears the guid, so WriteXml omits method_filter_guid until a guid
                // is set again.
                if (aDBInfo.MethodFilter != "")
                {
                    methodFilter = aDBInfo.MethodFilter;
                    methodFilterGuid = "";
                }

                // These two are always taken, even an empty state or the int.MinValue sentinel,
                // and the state is not passed through VState.ToValidState.
                versioningState = aDBInfo.VersioningState;
                changeListNumber = aDBInfo.ChangeListNumber;
            }
        }
    }
}
