/*
 * Parses an XML configuration string into an object graph: a default proxy with optional named
 * additional proxies, a list of data connections (each with optional issue-rank settings) and
 * export settings with identifier types, project filters and class-mapping settings. Parsing runs
 * from the constructor over one forward-only XmlReader. Handlers for container elements loop until
 * they meet the end element at their own starting depth, so the parent loop resumes just after
 * that subtree. Attribute readers visit each attribute, switch on its lowercased name and move
 * back to the element before returning. After parsing, Validate checks that a named connection
 * exists, that the proxy URLs parse, and then that connection's URL scheme, proxy name and
 * credentials, collecting messages in a shared list and throwing when it is invalid.
 */
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    /// <summary>
    /// Holds the parsed configuration; the XML is read once, in the constructor, and validation
    /// later mutates only IsValid on connections and the shared error list.
    /// </summary>
    public class JIRAIntegrationConfig
    {
        private string _xmlObject;
        private ProxyInfo _proxyInfo = new ProxyInfo();
        private List<DataConnection> _dataConnections = new List<DataConnection>();
        /// <summary>
        /// Substrings that must not appear in a connection's username or password; the constructor
        /// stores the caller's list itself, and validation reads it on every call.
        /// </summary>
        private List<string> _invalidServerVars = new List<string>();
        /// <summary>
        /// Collects the messages for one connection validation; both string-taking
        /// ValidateDataConnection variants replace it before each run so messages from an earlier
        /// run are not carried over.
        /// </summary>
        private List<string> _errorMessages = new List<string>();

        /// <summary>
        /// Copied into each DataConnection as BriritorTempDir while parsing, so changing it after
        /// construction does not reach connections already read.
        /// </summary>
        public string AlfaTempDir { get; set; }
        public string ImportFile { get; set; }
        public List<DataConnection> DataConnections { get { return _dataConnections; } }
        public ProxyInfo ProxyInfo { get { return _proxyInfo; } }
        public ExportSettings ExportSettings { get; set; }

        /// <summary>
        /// Reads no XML, so DataConnections stays empty and ProxyInfo keeps its freshly constructed
        /// values.
        /// </summary>
        public JIRAIntegrationConfig()
        {
            this.ExportSettings = new ExportSettings();
        }

        /// <summary>
        /// Chains to the full constructor with empty strings for the temp directory and import
        /// file.
        /// </summary>
        public JIRAIntegrationConfig(string xmlObject, List<string> invalidServerVars) : this(xmlObject, invalidServerVars, string.Empty, string.Empty) { }

        public JIRAIntegrationConfig(string xmlObject, List<string> invalidServerVars, string alfaTempDir, string importFile)
        {
            // Both null and empty input are rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(xmlObject))
                throw new ArgumentNullException("xmlObject");

            this._xmlObject = xmlObject;
            this._invalidServerVars = invalidServerVars;
            this.AlfaTempDir = alfaTempDir;
            this.ImportFile = importFile;

            // Parsing runs here, so malformed XML or a non-numeric or non-boolean attribute value
            // surfaces as an exception from the constructor itself.
            this.ReadXml();
        }

        private void ReadXml()
        {
            // Both readers are disposed once parsing returns; no parsed object keeps a reference
            // to them.
            using (StringReader stringReader = new StringReader(this._xmlObject))
            {
                using (XmlReader textReader = XmlReader.Create(stringReader))
                {
                    this.ReadXml(textReader);
                }
            }
        }

        /// <summary>
        /// Called with a reader that has not yet been advanced. IsEmptyElement is then false and
        /// Depth is 0, so the loop below runs until the root element's end tag. The root may have
        /// any name.
        /// </summary>
        protected virtual void ReadXml(XmlReader reader)
        {
            // If the XML node is empty, there are no child nodes to read
            if (reader.IsEmptyElement)
                return;

            // Depth of the node the method started on. Only an end element at this same depth ends
            // the loop; end tags of deeper nodes fall through.
            int parentNodeDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Names are matched case-insensitively and at any depth. Other elements
                        // are not skipped as a whole: the loop keeps reading into them, so a Proxy
                        // nested inside an unrecognised element is still handled.
                        if (reader.Name.Equals("Proxy", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddProxy(reader);
                        }
                        else if (reader.Name.Equals("DataConnections", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddDataConnections(reader);
                        }
                        else if (reader.Name.Equals("ExportSettings", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddExportSettings(reader);
                        }
                        break;

                    // Each handler returns positioned on its own end element (or on the element
                    // itself when it is self-closing), so the next Read moves past it and cannot
                    // end this loop early.
                    case XmlNodeType.EndElement:
                        if (reader.Depth == parentNodeDepth)
                            return;

                        break;
                }
            }
        }

        protected void AddProxy(XmlReader reader)
        {
            // Depth is captured while still on the element, before attribute reading moves the
            // reader onto attribute nodes.
            int parentNodeDepth = reader.Depth;

            // Attributes are read before the IsEmptyElement check so that a self-closing Proxy
            // element still sets the default proxy. A second Proxy element overwrites only the
            // attributes it carries.
            this.AddDefaultProxy(reader);

            // If the XML node is empty, there are no child nodes to read
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("AdditionalProxies", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddAdditionalProxies(reader);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == parentNodeDepth)
                            return;

                        break;
                }
            }
        }

        /// <summary>
        /// Writes directly onto the shared _proxyInfo. Attribute names are matched
        /// case-insensitively, values are trimmed, and unknown attributes are ignored.
        /// </summary>
        private void AddDefaultProxy(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                string nodeName = reader.Name.ToLowerInvariant();
                string nodeValue = reader.Value.Trim();

                switch (nodeName)
                {
                    case "url":
                        _proxyInfo.Url = nodeValue;
                        break;

                    case "username":
                        _proxyInfo.User = nodeValue;
                        break;

                    case "password":
                        _proxyInfo.Password = nodeValue;
                        break;

                    case "domain":
                        _proxyInfo.Domain = nodeValue;
                        break;
                }
            }

            // Required before returning: on an attribute node IsEmptyElement reads false, so
            // without this a self-closing Proxy would make AddProxy loop on past its own end,
            // reading the rest of the document.
            reader.MoveToElement();
        }

        private void AddAdditionalProxies(XmlReader reader)
        {
            // Each AdditionalProxies element replaces the list, so only the entries of the last
            // such element survive. The list is created even for a self-closing element, leaving a
            // non-null empty list that validation then iterates with no entries.
            _proxyInfo.AdditionalProxies = new AdditionalProxyInfos();
            _proxyInfo.AdditionalProxies.AdditionalProxy = new List<AdditionalProxyInfo>();
            int parentNodeDepth = reader.Depth;

            // If the XML node is empty, there are no child nodes to read
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("AdditionalProxy", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddAdditionalProxy(reader);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == parentNodeDepth)
                            return;

                        break;
                }
            }
        }

        /// <summary>
        /// Reads only attributes; the AddAdditionalProxies loop keeps going through any children.
        /// The entry is appended even when name or url is missing, and duplicate names are kept.
        /// </summary>
        private void AddAdditionalProxy(XmlReader reader)
        {
            AdditionalProxyInfo newAdditionalProxyInfo = new AdditionalProxyInfo();

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                string nodeName = reader.Name.ToLowerInvariant();
                string nodeValue = reader.Value.Trim();

                switch (nodeName)
                {
                    case "name":
                        newAdditionalProxyInfo.Name = nodeValue;
                        break;

                    case "url":
                        newAdditionalProxyInfo.Url = nodeValue;
                        break;

                    case "username":
                        newAdditionalProxyInfo.User = nodeValue;
                        break;

                    case "password":
                        newAdditionalProxyInfo.Password = nodeValue;
                        break;

                    case "domain":
                        newAdditionalProxyInfo.Domain = nodeValue;
                        break;
                }
            }

            // Appended in document order.
            _proxyInfo.AdditionalProxies.AdditionalProxy.Add(newAdditionalProxyInfo);
            // Returns to the element so the caller's loop continues from the element node rather
            // than from an attribute.
            reader.MoveToElement();
        }

        /// <summary>
        /// Does not clear the list, so a second DataConnections element appends to the connections
        /// already read.
        /// </summary>
        protected void AddDataConnections(XmlReader reader)
        {
            int parentNodeDepth = reader.Depth;

            // If the XML node is empty, there are no child nodes to read
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("DataConnection", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddDataConnection(reader);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == parentNodeDepth)
                            return;

                        break;
                }
            }
        }

        private void AddDataConnection(XmlReader reader)
        {
            // Captured before the attribute read, while the reader is on the DataConnection
            // element.
            int parentNodeDepth = reader.Depth;
            DataConnection newDataConnection = new DataConnection();
            // Set before the attributes are read; no attribute of the element can override it.
            newDataConnection.BriritorTempDir = AlfaTempDir;
            // Leaves the reader back on the element, which keeps the IsEmptyElement check just
            // below meaningful.
            newDataConnection.ReadXmlAttributes(reader);

            // A self-closing connection has no children and no end tag
            if (reader.IsEmptyElement)
            {
                _dataConnections.Add(newDataConnection);
                return;
            }

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // An IssueRank found at any depth inside the connection is applied to it.
                        // Each one replaces the previous, so the last wins.
                        if (reader.Name.Equals("IssueRank", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddIssueRank(reader, newDataConnection);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == parentNodeDepth)
                        {
                            // A connection with children is added to the list only when its own end
                            // tag is reached, so a connection whose end tag never arrives is never added.
                            _dataConnections.Add(newDataConnection);
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads attributes only and leaves the reader on the IssueRank element;
        /// AddDataConnection's loop carries on from there.
        /// </summary>
        private void AddIssueRank(XmlReader reader, DataConnection dataConnection)
        {
            IssueRank issueRank = new IssueRank();
            issueRank.ReadXmlAttributes(reader);
            dataConnection.IssueRank = issueRank;
        }

        /// <summary>
        /// Replaces the instance made by the constructor or by an earlier ExportSettings element,
        /// so only the last one's settings remain. ExportSettings.ReadXml consumes everything up to
        /// its own end tag.
        /// </summary>
        private void AddExportSettings(XmlReader reader)
        {
            this.ExportSettings = new ExportSettings();
            this.ExportSettings.ReadXml(reader);
        }

        /// <summary>
        /// Order matters: the name check runs first and throws the localized
        /// AlfaDataGetterException when no connection matches. ValidateSelectedDataConnection uses
        /// Single, which would otherwise throw a bare InvalidOperationException. Proxy URLs are
        /// checked before the connection itself.
        /// </summary>
        public void Validate(string dataConnName)
        {
            ValidateSelectedDataConnectionName(dataConnName);
            ValidateAllProxyInfo();
            ValidateSelectedDataConnection(dataConnName);
        }

        private void ValidateSelectedDataConnectionName(string dataConnName)
        {
            // Ordinal, case-sensitive match that includes inactive connections. If two connections
            // share the name, SingleOrDefault throws InvalidOperationException instead of
            // returning.
            var dataConnection = _dataConnections.SingleOrDefault(dc => dc.Name.Equals(dataConnName));
            if (dataConnection == null)
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.DataConnectionNotFound), dataConnName));
        }

        private void ValidateAllProxyInfo()
        {
            this.ValidateDefaultProxy();
            this.ValidateAdditionalProxies();
        }

        /// <summary>
        /// An unset default proxy URL passes. Any other value must be accepted by the Uri
        /// constructor.
        /// </summary>
        private void ValidateDefaultProxy()
        {
            try
            {
                if (string.IsNullOrEmpty(_proxyInfo.Url))
                    return;

                // The Uri is built only for its exception; it reads the same object as _proxyInfo
                // through the property.
                Uri validatedUri = new Uri(ProxyInfo.Url);
            }
            catch (UriFormatException)
            {
                throw new AlfaDataGetterException(ExtensionsTr.Tr(Constants.Messages.Error.InvalidDefaultProxyUrlFormat));
            }
        }

        /// <summary>
        /// Skips when no AdditionalProxies element was parsed. Unlike the default proxy, an entry
        /// without a url fails: new Uri(null) throws ArgumentNullException and an empty string
        /// throws UriFormatException, and both are caught below. The first bad entry ends the loop.
        /// </summary>
        private void ValidateAdditionalProxies()
        {
            if (_proxyInfo.AdditionalProxies == null || _proxyInfo.AdditionalProxies.AdditionalProxy == null)
                return;

            foreach (var item in _proxyInfo.AdditionalProxies.AdditionalProxy)
            {
                try
                {
                    Uri validatedUri = new Uri(item.Url);
                }
                catch (Exception ex) when (ex is UriFormatException || ex is ArgumentNullException)
                {
                    throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.InvalidAdditionalProxyUrlFormat), item.Name));
                }
            }
        }

        /// <summary>
        /// False for a null or empty list, true otherwise.
        /// </summary>
        private bool AnyDataConnections()
        {
            if (_dataConnections == null)
                return false;

            if (_dataConnections.Count == 0)
                return false;

            return true;
        }

        /// <summary>
        /// IsValid starts true and only validation sets it false, so before any validation no
        /// active connection counts as invalid.
        /// </summary>
        private bool AnyInvalidDataConnections()
        {
            return _dataConnections.Where(dc => dc.IsActive && !dc.IsValid).Count() > 0;
        }

        /// <summary>
        /// Lazily evaluated: the filter runs when the caller enumerates, so it reflects IsValid as
        /// it is at that moment. Before validation, every active connection is included.
        /// </summary>
        public IEnumerable<DataConnection> GetValidDataConnections()
        {
            return _dataConnections.Where(dc => dc.IsActive && dc.IsValid);
        }

        /// <summary>
        /// Returns null when no name matches (ordinal, case-sensitive, inactive included).
        /// Duplicate names throw InvalidOperationException.
        /// </summary>
        public DataConnection GetDataConnectionByName(string dcName)
        {
            return this._dataConnections.SingleOrDefault(dc => dc.Name.Equals(dcName));
        }

        /// <summary>
        /// Names of active connections only, in document order, evaluated lazily.
        /// </summary>
        public IEnumerable<string> GetDataConnectionNames()
        {
            return this.DataConnections.Where(dc => dc.IsActive).Select(dc => dc.Name);
        }

        /// <summary>
        /// Public counterpart of the check Validate performs. It throws IntegrationException
        /// instead of AlfaDataGetterException, and because it uses Single, an unknown or duplicated
        /// name throws InvalidOperationException.
        /// </summary>
        public void ValidateDataConnection(string dataConnName)
        {
            _errorMessages = new List<string>();
            DataConnection selectedDC = _dataConnections.Single(dc => dc.Name.Equals(dataConnName));
            this.ValidateDataConnection(selectedDC);
            // The message is the connection heading followed by each specific error, one per line.
            if (!selectedDC.IsValid)
                throw new IntegrationException(string.Join(Environment.NewLine, _errorMessages));
        }

        /// <summary>
        /// Like the public overload, this resets the shared error list before validating.
        /// </summary>
        private void ValidateSelectedDataConnection(string dataConnName)
        {
            // Validate has already confirmed exactly one match by this point, so Single cannot
            // fail here.
            _errorMessages = new List<string>();
            DataConnection selectedDC = _dataConnections.Single(dc => dc.Name.Equals(dataConnName));
            this.ValidateDataConnection(selectedDC);
            if (!selectedDC.IsValid)
                throw new AlfaDataGetterException(string.Join(Environment.NewLine, _errorMessages));
        }

        /// <summary>
        /// Builds a local list that starts with a heading naming the connection. The three checks
        /// append to it and may set IsValid to false. Only if the connection ends up invalid is the
        /// list copied into _errorMessages, so a passing connection leaves that list empty. IsValid
        /// is never set back to true here; it starts true from the DataConnection constructor.
        /// </summary>
        private void ValidateDataConnection(DataConnection dataConnection)
        {
            List<string> errorMessages = new List<string>();
            errorMessages.Add(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.InvalidDataConnection), dataConnection.Name));

            // The checks are independent and all run, so one message is reported for each failing
            // aspect rather than stopping at the first.
            this.ValidateServerUrl(dataConnection, errorMessages);
            this.ValidateProxyName(dataConnection, errorMessages);
            this.ValidateServerVariables(dataConnection, errorMessages);

            if (!dataConnection.IsValid)
            {
                _errorMessages.AddRange(errorMessages);
            }
        }

        /// <summary>
        /// The trailing slash was already stripped at parse time. A missing serverurl attribute
        /// leaves ServerUrl null, and the Uri constructor then throws ArgumentNullException,
        /// reported as a format error.
        /// </summary>
        private void ValidateServerUrl(DataConnection dataConnection, IList<string> errorMessages)
        {
            try
            {
                Uri serverUri = new Uri(dataConnection.ServerUrl);

                if (serverUri.Scheme != Uri.UriSchemeHttp && serverUri.Scheme != Uri.UriSchemeHttps)
                {
                    dataConnection.IsValid = false;
                    errorMessages.Add(ExtensionsTr.Tr(Constants.Messages.Error.InvalidUrlScheme));
                }
            }
            catch (Exception ex) when (ex is UriFormatException || ex is ArgumentNullException)
            {
                dataConnection.IsValid = false;
                errorMessages.Add(ExtensionsTr.Tr(Constants.Messages.Error.InvalidServerUrlFormat));
            }
        }

        private void ValidateProxyName(DataConnection dataConnection, IList<string> errorMessages)
        {
            // An empty proxy or "none" in any letter case means no additional proxy and passes.
            // Any other name must resolve through GetAdditionalProxy.
            if (string.IsNullOrEmpty(dataConnection.Proxy) || dataConnection.Proxy.ToLowerInvariant().Equals("none"))
                return;

            AdditionalProxyInfo selectedProxy = _proxyInfo.GetAdditionalProxy(dataConnection.Proxy);
            if (selectedProxy == null)
            {
                dataConnection.IsValid = false;
                errorMessages.Add(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.InvalidProxyName), dataConnection.Proxy));
            }
        }

        /// <summary>
        /// Each forbidden substring is checked against the username first. Because of else-if, a
        /// substring found in the username is not also checked against the password, although a
        /// later substring can still flag the password. Example with forbidden ["$A","$B"],
        /// username "x$A" and password "$B": the first pass adds the username message and the
        /// second adds the password message. The Contains check keeps a field from being reported
        /// twice when several substrings match it.
        /// </summary>
        private void ValidateServerVariables(DataConnection dataConnection, IList<string> errorMessages)
        {
            foreach (string invalidVariable in _invalidServerVars)
            {
                if (dataConnection.Username != null && dataConnection.Username.Contains(invalidVariable))
                {
                    if (!errorMessages.Contains(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.InvalidServerVariable), dataConnection.Username, "Username")))
                    {
                        errorMessages.Add(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.InvalidServerVariable), dataConnection.Username, "Username"));
                        dataConnection.IsValid = false;
                    }
                }
                else if (dataConnection.Password != null && dataConnection.Password.Contains(invalidVariable))
                {
                    if (!errorMessages.Contains(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.InvalidServerVariable), dataConnection.Password, "Password")))
                    {
                        errorMessages.Add(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.InvalidServerVariable), dataConnection.Password, "Password"));
                        dataConnection.IsValid = false;
                    }
                }
            }
        }

        /// <summary>
        /// Copies fields into a new ProxyDetail rather than returning the stored proxy objects.
        /// </summary>
        public ProxyDetail GetProxyDetail(string additionalProxyName)
        {
            ProxyDetail proxyDetail = new ProxyDetail();

            // No name selects the default proxy, copied even when its Url is unset.
            if (string.IsNullOrEmpty(additionalProxyName))
            {
                proxyDetail.Url = this.ProxyInfo.Url;
                proxyDetail.User = this.ProxyInfo.User;
                proxyDetail.Password = this.ProxyInfo.Password;
                proxyDetail.Domain = this.ProxyInfo.Domain;
                return proxyDetail;
            }

            // "none" in any letter case means no proxy at all, and the method returns null instead
            // of a ProxyDetail.
            if (additionalProxyName.ToLower().Equals("none"))
                return null;

            // The named lookup is dereferenced directly below, so callers are expected to pass a
            // name that validation has accepted.
            var proxy = this.ProxyInfo.GetAdditionalProxy(additionalProxyName);

            proxyDetail.Url = proxy.Url;
            proxyDetail.User = proxy.User;
            proxyDetail.Password = proxy.Password;
            proxyDetail.Domain = proxy.Domain;

            return proxyDetail;
        }
    }

    /// <summary>
    /// One connection's settings as read from a DataConnection element's attributes. PageSize and
    /// HttpTimeout default to 0 when their attributes are absent.
    /// </summary>
    public class DataConnection
    {
        public string Name { get; set; }
        public string MajorVersion { get; set; }
        public string ServerUrl { get; set; }
        public string ServerCertificatePath { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int PageSize { get; set; }
        public bool IsActive { get; set; }
        public string BriritorTempDir { get; set; }
        public bool IsValid { get; set; }
        public string Proxy { get; set; }
        public IssueRank IssueRank { get; set; }
        public int MaxThreadCount { get; set; }
        public int HttpTimeout { get; set; }
        public bool GDPR { get; set; }

        /// <summary>
        /// A connection is active and valid until its attributes or validation say otherwise;
        /// MaxThreadCount is -1 until set.
        /// </summary>
        public DataConnection()
        {
            this.IsActive = true;
            this.IsValid = true;
            this.MaxThreadCount = -1;
            this.GDPR = false;
        }

        /// <summary>
        /// Attribute names are matched case-insensitively and values are trimmed. Unknown
        /// attributes are ignored, and the reader is returned to the element at the end.
        /// </summary>
        internal void ReadXmlAttributes(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                string nodeName = reader.Name.ToLowerInvariant();
                string nodeValue = reader.Value.Trim();

                switch (nodeName)
                {
                    case "name":
                        Name = nodeValue;
                        break;

                    case "majorversion":
                        MajorVersion = nodeValue;
                        break;

                    case "proxy":
                        Proxy = nodeValue;
                        break;

                    case "serverurl":
                        // Removes one trailing slash only: a value ending "/jira//" becomes one
                        // ending "/jira/".
                        ServerUrl = nodeValue.EndsWith("/") ? nodeValue.Remove(nodeValue.Length - 1) : nodeValue;
                        break;

                    case "username":
                        Username = nodeValue;
                        break;

                    // The certificate path is read from an attribute spelled
                    // servicecertificatepath.
                    case "servicecertificatepath":
                        ServerCertificatePath = nodeValue;
                        break;

                    case "password":
                        Password = nodeValue;
                        break;

                    case "pagesize":
                        // int.Parse and the Convert.ToInt32 calls below throw FormatException on
                        // non-numeric text, which propagates out of the constructor.
                        PageSize = int.Parse(nodeValue);
                        break;

                    case "maxthreadcount":
                        MaxThreadCount = Convert.ToInt32(nodeValue);
                        break;

                    case "httptimeout":
                        HttpTimeout = Convert.ToInt32(nodeValue);
                        break;

                    case "isactive":
                        // Convert.ToBoolean accepts only "true" or "false" in any letter case;
                        // values such as "1" or "yes" throw FormatException.
                        IsActive = Convert.ToBoolean(nodeValue);
                        break;

                    case "useridentifier":
                        // Only "accountid" in any letter case sets GDPR. Any other value leaves it
                        // unchanged, which is false by default.
                        if (nodeValue.ToLower().Equals("accountid"))
                        {
                            GDPR = true;
                            break;
                        }
                        else
                        {
                            break;
                        }

                }
            }
            reader.MoveToElement();
        }

        /// <summary>
        /// A missing majorversion leaves MajorVersion null; Convert.ToInt16 turns that into 0, so
        /// the result is false. "5" gives true, "4" gives false, and text such as "5.1" throws
        /// FormatException.
        /// </summary>
        public bool IsJiraRestApiSupported()
        {
            if (Convert.ToInt16(this.MajorVersion) >= 5)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Same parsing as above with a threshold of 7: "7" gives true and "6" gives false.
        /// </summary>
        public bool IsJiraAgileApiSupported()
        {
            if (Convert.ToInt16(this.MajorVersion) >= 7)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Uses the same version threshold as the agile check.
        /// </summary>
        public bool IsGroupMemberApiSupported()
        {
            return IsJiraAgileApiSupported();
        }
    }

    /// <summary>
    /// Issue-rank options of one connection; disabled with field id 0 unless attributes set them.
    /// </summary>
    public class IssueRank
    {
        public bool Enabled { get; set; }
        public int RankFieldId { get; set; }

        public IssueRank()
        {
            this.Enabled = false;
        }

        /// <summary>
        /// Same attribute pattern as DataConnection. Convert throws FormatException on values that
        /// are not boolean or numeric.
        /// </summary>
        internal void ReadXmlAttributes(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                string nodeName = reader.Name.ToLowerInvariant();
                string nodeValue = reader.Value.Trim();

                switch (nodeName)
                {
                    case "enabled":
                        Enabled = Convert.ToBoolean(nodeValue);
                        break;

                    case "rankfieldid":
                        RankFieldId = Convert.ToInt32(nodeValue);
                        break;
                }
            }
            reader.MoveToElement();
        }
    }

    /// <summary>
    /// Export options read from the ExportSettings element's attributes and from three kinds of
    /// child sections.
    /// </summary>
    public class ExportSettings
    {
        private IDictionary<string, DataTypeIdentifierType> _identifierTypes = new Dictionary<string, DataTypeIdentifierType>();
        private List<string> _primaryBriritorReportCategories = new List<string>();
        private List<string> _secondaryBriritorReportCategories = new List<string>();
        private List<ProjectFilter> _filters = new List<ProjectFilter>();
        private List<AlfaIntegrationPatternClassSetting> _patternClassSettings = new List<AlfaIntegrationPatternClassSetting>();
        public List<string> PrimaryBriritorReportCategories
        {
            get { return _primaryBriritorReportCategories; }
            set { _primaryBriritorReportCategories = value; }
        }
        public List<string> SecondaryBriritorReportCategories
        {
            get { return _secondaryBriritorReportCategories; }
            set { _secondaryBriritorReportCategories = value; }
        }
        /// <summary>
        /// The initializer gives false, but the constructor runs afterwards and sets true, so the
        /// effective default is true.
        /// </summary>
        public bool UpdateJIRAObjectsOnSync { get; set; } = false;
        public int MaxThreadCount { get; set; } = -1;
        public bool BulkCreateMode { get; set; } = false;
        public int BulkCreateBatchSize { get; set; } = 100;

        public string JIRAFieldIDToMapBriritorObject { get; set; }

        public int BulkCreateMaxThreadCount { get; set; } = -1;

        public DataTypeIdentifierType DefaultDataTypeIdentifierType { get; set; }
        public IDictionary<string, DataTypeIdentifierType> IdentifierTypes { get { return _identifierTypes; } }
        public List<ProjectFilter> ProjectFilters { get { return _filters; } }
        public List<AlfaIntegrationPatternClassSetting> PatternClassSettings { get { return _patternClassSettings; } }
        public ExportSettings()
        {
            this.UpdateJIRAObjectsOnSync = true;
            this.MaxThreadCount = -1;
            this.BulkCreateMode = false;
            this.BulkCreateBatchSize = 100;
            this.BulkCreateMaxThreadCount = -1;
        }
        /// <summary>
        /// Attributes are read first. ReadXmlAttributes returns the reader to the element, which
        /// keeps the Depth and IsEmptyElement reads below pointing at the element itself.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            this.ReadXmlAttributes(reader);
            int parentNodeDepth = reader.Depth;

            // If the XML node is empty, there are no child nodes to read
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("JIRADataTypeIdentifierTypes", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddDataTypeIdentifierTypes(reader);
                        }
                        else if (reader.Name.Equals("JIRAProjectFilters", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddProjectFilters(reader);
                        }
                        else if (reader.Name.Equals("BriritorClassMappingStandardPropertySettings", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddPatternClassSettings(reader);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == parentNodeDepth)
                            return;

                        break;
                }
            }
        }

        public void ReadXmlAttributes(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                string nodeName = reader.Name.ToLowerInvariant();
                string nodeValue = reader.Value.Trim();

                switch (nodeName)
                {
                    // The list is split on commas without trimming, so "A, B" gives "A" and " B".
                    // An empty value skips to the next attribute and keeps the current list.
                    case "primarybriritorreportcategory":
                        if (string.IsNullOrEmpty(nodeValue))
                            continue;

                        this.PrimaryBriritorReportCategories = nodeValue.Split(',').ToList();
                        break;

                    case "secondarybriritorreportcategory":
                        if (string.IsNullOrEmpty(nodeValue))
                            continue;

                        this.SecondaryBriritorReportCategories = nodeValue.Split(',').ToList();
                        break;

                    // The attribute name differs from the property name it fills.
                    case "updatejiraobjectsonstructuresync":
                        this.UpdateJIRAObjectsOnSync = Convert.ToBoolean(nodeValue);
                        break;

                    case "maxthreadcount":
                        this.MaxThreadCount = Convert.ToInt32(nodeValue);
                        break;

                    case "bulkcreatemode":
                        this.BulkCreateMode = Convert.ToBoolean(nodeValue);
                        break;

                    case "bulkcreatebatchsize":
                        this.BulkCreateBatchSize = Convert.ToInt32(nodeValue);
                        break;

                    case "jirafieldidtomapbriritorobject":
                        this.JIRAFieldIDToMapBriritorObject = nodeValue;
                        break;

                    case "bulkcreatemaxthreadcount":
                        this.BulkCreateMaxThreadCount = Convert.ToInt32(nodeValue);
                        break;
                }
            }

            // Runs after all attributes have been read, so attribute order does not matter. With
            // maxthreadcount="8" and no bulk value, -1 becomes 8; if both are unset, it stays -1.
            if (BulkCreateMaxThreadCount <= 0)
            {
                this.BulkCreateMaxThreadCount = MaxThreadCount;
            }

            reader.MoveToElement();
        }

        /// <summary>
        /// Reads attributes only; children of this element are left to the ReadXml loop. Each
        /// attribute other than the default becomes a dictionary entry keyed by its name as
        /// written, not lowercased. Lookups are therefore case-sensitive, and a repeated name from
        /// a second such element makes Add throw ArgumentException.
        /// </summary>
        private void AddDataTypeIdentifierTypes(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                string nodeName = reader.Name.ToLowerInvariant();
                string nodeValue = reader.Value.Trim();

                if (nodeName == "defaultdatatypeidentifiertype")
                {
                    this.DefaultDataTypeIdentifierType = GetDataTypeIdentifierType(nodeValue);
                }
                else
                {
                    this._identifierTypes.Add(reader.Name, GetDataTypeIdentifierType(nodeValue));
                }
            }
            reader.MoveToElement();
        }

        /// <summary>
        /// Matched case-insensitively; any unrecognised value, including an empty one, maps to ID.
        /// </summary>
        private DataTypeIdentifierType GetDataTypeIdentifierType(string identifierType)
        {
            switch (identifierType.ToLowerInvariant())
            {
                case "id":
                    return DataTypeIdentifierType.ID;

                case "key":
                    return DataTypeIdentifierType.Key;

                case "name":
                    return DataTypeIdentifierType.Name;

                default:
                    return DataTypeIdentifierType.ID;
            }
        }

        /// <summary>
        /// Filters accumulate, so several JIRAProjectFilters elements add to the same list.
        /// </summary>
        private void AddProjectFilters(XmlReader reader)
        {
            int parentNodeDepth = reader.Depth;

            // If the XML node is empty, there are no child nodes to read
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("Filter", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddProjectFilter(reader);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == parentNodeDepth)
                            return;

                        break;
                }
            }
        }

        private void AddProjectFilter(XmlReader reader)
        {
            ProjectFilter filter = new ProjectFilter();
            // ProjectFilter.ReadXml consumes up to the Filter end tag, so its Condition children
            // never reach the loop in AddProjectFilters.
            filter.ReadXml(reader);
            _filters.Add(filter);
        }

        /// <summary>
        /// Same depth-bounded loop as AddProjectFilters, collecting Setting elements.
        /// </summary>
        private void AddPatternClassSettings(XmlReader reader)
        {
            int parentNodeDepth = reader.Depth;

            // If the XML node is empty, there are no child nodes to read
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("Setting", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddPatternClassSetting(reader);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == parentNodeDepth)
                            return;

                        break;
                }
            }
        }

        private void AddPatternClassSetting(XmlReader reader)
        {
            AlfaIntegrationPatternClassSetting patternClassSetting = new AlfaIntegrationPatternClassSetting();
            // Only attributes are read; the AddPatternClassSettings loop continues from this
            // element.
            patternClassSetting.ReadXmlAttributes(reader);
            _patternClassSettings.Add(patternClassSetting);
        }

        /// <summary>
        /// An exact, case-sensitive key match; any other name falls back to
        /// DefaultDataTypeIdentifierType.
        /// </summary>
        public DataTypeIdentifierType GetIdentifierTypeForDataType(string identifierTypeAttrName)
        {
            if (_identifierTypes.ContainsKey(identifierTypeAttrName))
                return _identifierTypes[identifierTypeAttrName];
            else
                return this.DefaultDataTypeIdentifierType;
        }

        public string[] GetPermittedStdProperties(string className)
        {
            // Class names are compared case-insensitively and the first matching setting wins.
            var patternClassSetting = _patternClassSettings.FirstOrDefault(x => x.AlfaClassName.ToLowerInvariant().Equals(className.ToLowerInvariant()));
            // No setting for the class yields an empty array rather than null.
            if (patternClassSetting == null)
                return new string[] { };
            // Split on commas without trimming, so spaces after commas stay in the property names.
            return patternClassSetting.PermittedStdProperties.Split(',');
        }
    }

    /// <summary>
    /// One named filter and its conditions, in document order.
    /// </summary>
    public class ProjectFilter
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List<FilterCondition> Conditions { get { return _conditions; } }
        private List<FilterCondition> _conditions = new List<FilterCondition>();

        /// <summary>
        /// The same depth-bounded loop used elsewhere; it returns on the Filter end tag, or
        /// straight after the attributes when the Filter element is self-closing.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            ReadXmlAttributes(reader);
            int parentNodeDepth = reader.Depth;

            // If the XML node is empty, there are no child nodes to read
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("Condition", StringComparison.OrdinalIgnoreCase))
                        {
                            this.AddFilterCondition(reader);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == parentNodeDepth)
                            return;

                        break;
                }
            }
        }

        /// <summary>
        /// Attribute names are matched case-insensitively, values are trimmed, and any other
        /// attribute is ignored.
        /// </summary>
        private void ReadXmlAttributes(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                string nodeName = reader.Name.ToLowerInvariant();
                string nodeValue = reader.Value.Trim();

                switch (nodeName)
                {
                    case "name":
                        Name = nodeValue;
                        break;

                    case "description":
                        Description = nodeValue;
                        break;
                }
            }
            reader.MoveToElement();
        }

        /// <summary>
        /// Each Condition element is read from its attributes and appended to the filter's
        /// conditions in document order.
        /// </summary>
        private void AddFilterCondition(XmlReader reader)
        {
            FilterCondition filterCondition = new FilterCondition();
            filterCondition.ReadXmlAttributes(reader);
            _conditions.Add(filterCondition);
        }
    }
}
