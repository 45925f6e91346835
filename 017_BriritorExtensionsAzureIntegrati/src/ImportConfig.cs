using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AzureIntegration
{
    /// <summary>
    /// Parses the import configuration XML once, in the constructor, and keeps the proxies and data
    /// connections it finds. Validate must be called separately; nothing is checked while parsing.
    /// </summary>
    public class ImportConfig
    {
        /// <summary>
        /// Property for holding the value of the variable AlfaTempDir.
        /// </summary>
        public string AlfaTempDir { get; set; }
        
        /// <summary>
        /// Property for holding the value of the variable ImportFile.
        /// </summary>
        public string ImportFile { get; set; }
        
        /// <summary>
        /// Property for holding the value of the variable DataConnections.
        /// </summary>
        public IList<DataConnection> DataConnections { get { return _dataConnections; } }
		
        /// <summary>
        /// Property for holding the value of the variable ProxyInfo.
        /// </summary>
        public ProxyInfo ProxyInfo { get { return _proxyInfo; } }
        
        /// <summary>
        /// List holding the names of the selected data connections.
        /// </summary>
        private List<string> _selectedDataConnNames;
        
        /// <summary>
        /// List of invalid server vars.
        /// </summary>
        private List<string> _invalidServerVars;
        
        /// <summary>
        /// Object holding the value of the specified xml document in the Constructor.
        /// </summary>
        private string _xmlObject;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="selectedDataConnNames">List holding the selected data connections.</param>
        /// <param name="alfaTempDirPath">String holding the temp folder path.</param>
        /// <param name="importFile">String holding the file name.</param>
        public ImportConfig(List<string> selectedDataConnNames, string alfaTempDirPath, string importFile)
            : this(null, selectedDataConnNames, new List<string>(), alfaTempDirPath, importFile)
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="xmlObject"></param>
        /// <param name="invalidServerVars"></param>
        public ImportConfig(string xmlObject, List<string> invalidServerVars)
            : this(xmlObject, new List<string>(), invalidServerVars, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="xmlObject"></param>
        /// <param name="selectedDataConnNames"></param>
        /// <param name="invalidServerVars"></param>
        public ImportConfig(string xmlObject, List<string> selectedDataConnNames, List<string> invalidServerVars)
            : this(xmlObject, selectedDataConnNames, invalidServerVars, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="xmlObject"></param>
        /// <param name="selectedDataConnNames"></param>
        /// <param name="invalidServerVars"></param>
        /// <param name="alfaTempDir"></param>
        /// <param name="importFile"></param>
        public ImportConfig(string xmlObject, 
            List<string> selectedDataConnNames, 
            List<string> invalidServerVars, 
            string alfaTempDir, 
            string importFile)
        {
            // An empty or null document is rejected before anything is stored. The first
            // two-argument constructor passes null, so it always throws here.
            if (string.IsNullOrEmpty(xmlObject))
            {
                throw new ArgumentNullException("xmlObject");
            }
            _xmlObject = xmlObject;

            // The lists are kept by reference, not copied, so later changes by the caller are seen
            // by validation and selection.
            _selectedDataConnNames = selectedDataConnNames;
            _invalidServerVars = invalidServerVars;

            AlfaTempDir = alfaTempDir;
            ImportFile = importFile;

            // Parsing runs last, after every field it may read has been set.
            ReadXml();
        }

        /// <summary>
        /// Holds the information about the proxies with which Agent communicates with Azure.
        /// </summary>
        private ProxyInfo _proxyInfo = new ProxyInfo();

        /// <summary>
        /// Holds the list of data connections.
        /// </summary>
        private IList<DataConnection> _dataConnections = new List<DataConnection>();
        
        /// <summary>
        /// error messages.
        /// </summary>
        private List<string> _errorMessages = new List<string>();

        /// <summary>
        /// Read the xml contents.
        /// </summary>
        private void ReadXml()
        {
            using (StringReader stringReader = new StringReader(_xmlObject))
            {
                using (XmlReader reader = XmlReader.Create(stringReader))
                {
                    ReadXml(reader);
                }
            }
        }

        /// <summary>
        /// Read the importConfig xml and populate the properties.
        /// </summary>
        /// <param name="reader"></param>
        private void ReadXml(XmlReader reader)
        {
            // Remembers the depth of the starting node so the loop stops at its matching end tag
            // and not at a nested one.
            int depth = reader.Depth;

            // A self-closing root has no children, and Read would move past it, so it is handled
            // here.
            if (reader.IsEmptyElement)
                return;
            
            while (reader.Read()) {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Element names are matched case-insensitively. Unknown elements are
                        // skipped, but their children are still walked.
                        if (string.Equals(reader.Name, "Proxy", StringComparison.OrdinalIgnoreCase))
                        {
                            AddProxy(reader);
                        }
                        else if (string.Equals(reader.Name, "DataConnections", StringComparison.OrdinalIgnoreCase))
                        {
                            AddDataConnections(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only the end tag at the starting depth ends the loop. Deeper end tags
                        // just fall through.
                        if (reader.Depth == depth)
                            return;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the Proxy element and adds it to _proxyInfo.
        /// </summary>
        /// <param name="reader"></param>
        private void AddProxy(XmlReader reader)
        {
            int depth = reader.Depth;

            // Attributes must be read while the reader is still on the Proxy element, before Read
            // moves it on.
            AddDefaultProxy(reader);

            // A self-closing Proxy has only attributes. Without this return the loop would read on
            // into the rest of the document.
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "AdditionalProxies", StringComparison.OrdinalIgnoreCase))
                        {
                            AddAdditionalProxies(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the default information about the proxy like Url, username, password, domain.
        /// </summary>
        /// <param name="reader"></param>
        private void AddDefaultProxy(XmlReader reader)
        {
            // Attribute names are lowered, so "URL" and "url" both match. Values are trimmed of
            // surrounding whitespace. Unknown attributes are ignored. If an attribute repeats, the
            // last one wins.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                var attrName = reader.Name.ToLowerInvariant();
                var attrValue = reader.Value.Trim();

                switch (attrName) 
                { 
                    case "url":
                        _proxyInfo.Url = attrValue;
                        break;
                    case "username":
                        _proxyInfo.User = attrValue;
                        break;
                    case "password":
                        _proxyInfo.Password = attrValue;
                        break;
                    case "domain":
                        _proxyInfo.Domain = attrValue;
                        break;
                }
            }
            // Move back to Element
            reader.MoveToElement();
        }

        /// <summary>
        /// Reads the AdditionalProxies node to fetch the child list of AdditionalProxy nodes and adds them to the _proxyInfo object.
        /// </summary>
        /// <param name="reader"></param>
        private void AddAdditionalProxies(XmlReader reader)
        {
            // Each AdditionalProxies element replaces any list read before, so only the last such
            // element in the document is kept.
            _proxyInfo.AdditionalProxies = new AdditionalProxyInfos();
            _proxyInfo.AdditionalProxies.AdditionalProxy = new List<AdditionalProxyInfo>();

            // A self-closing AdditionalProxies has no children, so the loop must not read past its
            // own end.
            int depth = reader.Depth;

            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "AdditionalProxy", StringComparison.OrdinalIgnoreCase))
                        {
                            AddAdditionalProxy(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the additional proxy information and adds it to the AdditionalProxies list of _proxyInfo. 
        /// </summary>
        /// <param name="reader"></param>
        private void AddAdditionalProxy(XmlReader reader)
        {
            // Every AdditionalProxy element adds one entry, even one with no attributes. A missing
            // url is left null until validation.
            AdditionalProxyInfo additionalProxyInfo = new AdditionalProxyInfo();

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                var attrName = reader.Name.ToLowerInvariant();
                var attrValue = reader.Value.Trim();

                switch (attrName)
                {
                    case "name":
                        additionalProxyInfo.Name = attrValue;
                        break;
                    case "url":
                        additionalProxyInfo.Url = attrValue;
                        break;
                    case "username":
                        additionalProxyInfo.User = attrValue;
                        break;
                    case "password":
                        additionalProxyInfo.Password = attrValue;
                        break;
                    case "domain":
                        additionalProxyInfo.Domain = attrValue;
                        break;
                }
            }

            // Duplicate names are all added. Which one a name lookup finds depends on
            // GetAdditionalProxy.
            _proxyInfo.AdditionalProxies.AdditionalProxy.Add(additionalProxyInfo);

            // Move back to Element
            reader.MoveToElement();
        }

        /// <summary>
        /// Read the xml between and inside DataConnections and add the data connections to the _dataConnections list object.
        /// </summary>
        /// <param name="reader"></param>
        private void AddDataConnections(XmlReader reader)
        {
            int depth = reader.Depth;

            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "DataConnection", StringComparison.OrdinalIgnoreCase))
                        {
                            AddDataConnection(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Populates the data connection information into the dataConnection object.
        /// </summary>
        /// <param name="reader"></param>
        private void AddDataConnection(XmlReader reader)
        {
            var dataConnection = new DataConnection();

            // Reads only the attributes. Child elements are skipped by the outer loop in
            // AddDataConnections.
            dataConnection.ReadXml(reader);
            _dataConnections.Add(dataConnection);
        }

        /// <summary>
        /// Anything that is wrong will result in throwing exceptions.
        /// </summary>
        public void Validate()
        {
            // The order matters: unknown names throw first, then bad proxy URLs, and only then are
            // per-connection errors collected.
            ValidateSelectedDataConnectionNames();
            ValidateAllProxyInfo();
            ValidateSelectedDataConnections();
        }

        /// <summary>
        /// Validate that all selected data connection names passed into the constructor exists in the import config structure.
        /// Throws an exception if any of the passed data connection names is not found.
        /// </summary>
        private void ValidateSelectedDataConnectionNames()
        {
            foreach (var dataConnName in _selectedDataConnNames)
            {
                // Names are compared case-sensitively. SingleOrDefault throws
                // InvalidOperationException if two connections share a name. A connection with no
                // name attribute has a null Name and never matches.
                if (_dataConnections.SingleOrDefault(dc => string.Equals(dc.Name, dataConnName)) == null)
                {
                    throw new AlfaDataGetterException(string.Format(Constants.Messages.Error.DataConnectionNotFound, dataConnName));
                }
            }
        }

        /// <summary>
        /// Validates the proxy information.
        /// </summary>
        private void ValidateAllProxyInfo()
        {
            ValidateDefaultProxy();
            ValidateAdditionalProxies();
        }

        /// <summary>
        /// Validates the default Proxy URl.
        /// </summary>
        private void ValidateDefaultProxy()
        {
            try
            {
                // No default proxy URL means no default proxy, which is allowed.
                if (string.IsNullOrEmpty(_proxyInfo.Url))
                    return;
                // Only relative or malformed URLs fail. Any absolute URI passes, whatever its
                // scheme.
                new Uri(ProxyInfo.Url);
            }
            catch (UriFormatException)
            {
                throw new AlfaDataGetterException(Constants.Messages.Error.InvalidDefaultProxyUrlFormat);
            }
        }

        /// <summary>
        /// Every additional proxy must have a parseable URL. A missing Url is reported the same
        /// way as a malformed one.
        /// </summary>
        private void ValidateAdditionalProxies()
        {
            if (_proxyInfo.AdditionalProxies == null || _proxyInfo.AdditionalProxies.AdditionalProxy == null)
                return;
            foreach (AdditionalProxyInfo proxy in _proxyInfo.AdditionalProxies.AdditionalProxy)
            {
                try
                {
                    new Uri(proxy.Url);
                }
                catch (UriFormatException)
                {
                    throw new AlfaDataGetterException(string.Format(Constants.Messages.Error.InvalidAdditionalProxyUrlFormat, proxy.Name));
                }
                catch (ArgumentNullException)
                {
                    throw new AlfaDataGetterException(string.Format(Constants.Messages.Error.InvalidAdditionalProxyUrlFormat, proxy.Name));
                }
            }
        }

        /// <summary>
        /// Checks if there are any valid dataconnections
        /// </summary>
        /// <returns></returns>
        private bool AnyDataConnections()
        {
            if (_dataConnections == null)
            {
                return false;
            }
            if (_dataConnections.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks whether there are any invalid data connections.
        /// </summary>
        private bool AnyInvalidDataConnections()
        {
            // Scans all connections, not just the selected ones. It sees the IsValid flags set
            // during this validation and during any earlier one.
            return _dataConnections.Where(dc => dc.IsValid == false).Count() > 0;
        }

        /// <summary>
        /// Fetches the valid data connections
        /// </summary>
        /// <returns>Enumerable of valid DataConnection</returns>
        public IEnumerable<DataConnection> GetValidDataConnections()
        {
            // Deferred: it reflects the IsValid flags at the time it is enumerated.
            return _dataConnections.Where(dc => dc.IsValid);
        }

        /// <summary>
        /// Fetches the DataConnections the selected Name property from the _selectedDataConnNames list.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DataConnection> GetSelectedDataConnections()
        {
            // Deferred and case-sensitive. Connections sharing a selected name are all returned.
            return _dataConnections.Where(dc => _selectedDataConnNames.Contains(dc.Name));
        }

        /// <summary>
        /// Validate the data connections passed in the selected data connection argument.
        /// </summary>
        private void ValidateSelectedDataConnections()
        {
            // The header line goes first, so the thrown message starts with it. It is added again
            // on every Validate call.
            _errorMessages.Add(Constants.Messages.Error.InvalidDataConnections);
            foreach (DataConnection dc in GetSelectedDataConnections())
            {
                ValidateDataConnection(dc);
            }
            if (AnyInvalidDataConnections())
            {
                throw new AlfaDataGetterException(String.Join(Environment.NewLine, _errorMessages));
            }
        }

        /// <summary>
        /// Validates the data connection.
        /// </summary>
        private void ValidateDataConnection(DataConnection dataConnection)
        {
            var errorMessages = new List<string>();
            // Each connection's messages start with its own header line. They are kept only if the
            // connection turns out invalid.
            errorMessages.Add(string.Format(Constants.Messages.Error.InvalidDataConnection, dataConnection.Name));

            ValidateProxyName(dataConnection, errorMessages);
            ValidateServerVariables(dataConnection, errorMessages);

            if (!dataConnection.IsValid)
            {
                _errorMessages.AddRange(errorMessages);
            }
        }

        /// <summary>
        /// An empty proxy or "none" (case-insensitive) means a direct connection. Any other value
        /// must name an additional proxy.
        /// </summary>
        private void ValidateProxyName(DataConnection dataConnection, IList<string> errorMessages)
        {
            if (string.IsNullOrEmpty(dataConnection.Proxy)) 
                return;
            if (dataConnection.Proxy.ToLower().Equals("none"))
                return;
            if (ProxyInfo.GetAdditionalProxy(dataConnection.Proxy) == null)
            {
                dataConnection.IsValid = false;
                errorMessages.Add(string.Format(Constants.Messages.Error.InvalidProxyName, dataConnection.Proxy));
            }
        }
        
        /// <summary>
        /// For each invalid variable, only the first matching field is reported, checked in the
        /// order TenantId, SubscriptionId, ClientId, ClientSecret. A missing attribute leaves its
        /// field null, and such a field is not checked.
        /// </summary>
        private void ValidateServerVariables(DataConnection dataConnection, IList<string> errorMessages)
        {
            foreach (var invServVar in _invalidServerVars)
            {
                if (dataConnection.TenantId != null && dataConnection.TenantId.Contains(invServVar))
                {
                    // The same field can match several invalid variables. This check keeps its
                    // message from being added twice.
                    if (!errorMessages.Contains(string.Format(Constants.Messages.Error.InvalidServerVariable, dataConnection.TenantId, "TenantId")))
                    {
                        errorMessages.Add(string.Format(Constants.Messages.Error.InvalidServerVariable, dataConnection.TenantId, "TenantId"));
                        dataConnection.IsValid = false;
                    }
                }
                else if (dataConnection.SubscriptionId != null && dataConnection.SubscriptionId.Contains(invServVar))
                {
                    if (!errorMessages.Contains(string.Format(Constants.Messages.Error.InvalidServerVariable, dataConnection.SubscriptionId, "SubscriptionId")))
                    {
                        errorMessages.Add(string.Format(Constants.Messages.Error.InvalidServerVariable, dataConnection.SubscriptionId, "SubscriptionId"));
                        dataConnection.IsValid = false;
                    }
                }
                else if (dataConnection.ClientId != null && dataConnection.ClientId.Contains(invServVar))
                {
                    if (!errorMessages.Contains(string.Format(Constants.Messages.Error.InvalidServerVariable, dataConnection.ClientId, "ClientId")))
                    {
                        errorMessages.Add(string.Format(Constants.Messages.Error.InvalidServerVariable, dataConnection.ClientId, "ClientId"));
                        dataConnection.IsValid = false;
                    }
                }
                else if (dataConnection.ClientSecret != null && dataConnection.ClientSecret.Contains(invServVar))
                {
                    if (!errorMessages.Contains(string.Format(Constants.Messages.Error.InvalidServerVariable, dataConnection.ClientSecret, "ClientSecret")))
                    {
                        errorMessages.Add(string.Format(Constants.Messages.Error.InvalidServerVariable, dataConnection.ClientSecret, "ClientSecret"));
                        dataConnection.IsValid = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds the information about the data connection read from the import config.
    /// </summary>
    public class DataConnection
    {
        /// <summary>
        /// Property for holding the value of the variable Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Property for holding the value of the variable TenantId.
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// Property for holding the value of the variable SubscriptionId.
        /// </summary>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Property for holding the value of the variable ClientId.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Property for holding the value of the variable ClientSecret.
        /// </summary>
        public string ClientSecret { get; set; }

        /// <summary>
        /// Starts true. Validation only ever sets it to false, never back to true.
        /// </summary>
        public bool IsValid { get; set; }

		/// <summary>
        /// Property for holding the value of the variable Proxy.
        /// </summary>
        public string Proxy { get; set; }

        public DataConnection()
        {
            IsValid = true;
        }

        /// <summary>
        /// Runs with the reader on the DataConnection element and leaves it back on that element,
        /// so the caller's loop carries on correctly.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                var attrName = reader.Name.ToLowerInvariant();
                var attrValue = reader.Value.Trim();

                switch (attrName)
                {
                    case "name":
                        Name = attrValue;
                        break;
                    case "proxy":
                        Proxy = attrValue;
                        break;
                    case "tenantid":
                        TenantId = attrValue;
                        break;
                    case "subscriptionid":
                        SubscriptionId = attrValue;
                        break;
                    case "clientid":
                        ClientId = attrValue;
                        break;
                    case "clientsecret":
                        ClientSecret = attrValue;
                        break;
                }
            }
            // Move back to Element
            reader.MoveToElement();
        }
    }
}
