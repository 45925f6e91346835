/*
 * Parses an XML configuration string into a default proxy, optional named additional proxies and a
 * list of DataConnection objects, then checks them on demand. The constructor runs the whole parse
 * at once through a chain of readers. Each reader reads until the end tag at its own starting
 * depth and hands nested elements to the next reader. Validate must be called separately: it
 * checks proxy URLs, then that active connections exist, then each active connection, and it
 * throws a single AlfaDataGetterException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Briritor.Extensions.Helpers;
using Messages = Briritor.Extensions.AWSDataGetter.Constants.Messages;

namespace Briritor.Extensions.AWSDataGetter
{
	public class DataGetterConfig
	{
		#region Fields
		private List<DataConnection> _dataConnections = new List<DataConnection>();
		private ProxyInfo _proxy = new ProxyInfo();
		private List<string> _errorMessages = new List<string>();
		/// <summary>
		/// Holds the substrings that must not appear in a connection's keys or account. Only the
		/// second constructor sets it, and validation iterates it, so it must be non-null whenever
		/// any connection is active.
		/// </summary>
		private List<string> _invalidServerVars;
		private string _xmlObject;
		#endregion

		public List<DataConnection> DataConnections
		{
			get { return _dataConnections; }
		}

		public ProxyInfo Proxy
		{
			get { return _proxy; }
		}

		public DataGetterConfig()
		{

		}
		
		public DataGetterConfig(string xmlObject, List<string> invalidServerVars)
		{
			if(string.IsNullOrEmpty(xmlObject))
			{
				// An empty string is rejected with the same exception type as null.
				throw new ArgumentNullException("xmlObject");
			}

			_xmlObject = xmlObject;
			_invalidServerVars = invalidServerVars;
			ReadXml();
		}
		#region XML Parsing
		private void ReadXml()
		{
			// XmlReader.Create leaves the reader before the first node, at depth 0 and not on an
			// empty element, so ReadXml(reader) consumes the entire document.
			using(var stringReader = new StringReader(_xmlObject))
			{
				using(var reader = XmlReader.Create(stringReader))
				{
					ReadXml(reader);
				}
			}
		}

		private void ReadXml(XmlReader reader)
		{
			// The root element sits at depth 0 here, so its closing tag ends the loop, and deeper
			// end tags are passed over.
			int startDepth = reader.Depth;
			if (reader.IsEmptyElement)
			{
				return;
			}

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (string.Equals(reader.Name, "Proxy", StringComparison.OrdinalIgnoreCase))
						{
							AddProxy(reader);
						}
						else 
						if (string.Equals(reader.Name, "DataConnections", StringComparison.OrdinalIgnoreCase))
						{
							AddDataConnections(reader);
						}
						break;
					case XmlNodeType.EndElement:
						if (reader.Depth == startDepth)
						{
							return;
						}

						break;
				}
			}
		}

		private void AddProxy(XmlReader reader)
		{
			int startDepth = reader.Depth;
			// Attributes are read first, and AddDefaultProxy calls MoveToElement before
			// IsEmptyElement is tested, since that property is false while positioned on an
			// attribute.
			AddDefaultProxy(reader);
			if (reader.IsEmptyElement)
			{
				return;
			}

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
						if (reader.Depth == startDepth)
						{
							return;
						}
						break;
				}
			}
		}

		private void AddDefaultProxy(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				string name = reader.Name.ToLower();
				string value = reader.Value.Trim();

				switch (name)
				{
					case "url":
						Proxy.Url = value;
						break;
					case "username":
						Proxy.User = value;
						break;
					case "password":
						Proxy.Password = value;
						break;
					case "domain":
						Proxy.Domain = value;
						break;
				}
			}
			reader.MoveToElement();
		}

		private void AddAdditionalProxies(XmlReader reader)
		{
			// Each AdditionalProxies element replaces any earlier list; an empty one leaves an
			// empty, non-null list.
			_proxy.AdditionalProxies = new AdditionalProxyInfos();
			_proxy.AdditionalProxies.AdditionalProxy = new List<AdditionalProxyInfo>();
			int startDepth = reader.Depth;
			if (reader.IsEmptyElement)
			{
				return;
			}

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
						if (reader.Depth == startDepth)
						{
							return;
						}
						break;
				}
			}
		}
		
		private void AddAdditionalProxy(XmlReader reader)
		{
			// Unknown attributes are ignored, and the proxy is added even without a Url;
			// validation later rejects that case.
			var proxy = new AdditionalProxyInfo();
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				string name = reader.Name.ToLower();
				string value = reader.Value.Trim();

				switch(name)
				{
					case "name":
						proxy.Name = value;
						break;
					case "url":
						proxy.Url = value;
						break;
					case "username":
						proxy.User = value;
						break;
					case "password":
						proxy.Password = value;
						break;
					case "domain":
						proxy.Domain = value;
						break;
				}
			}
			_proxy.AdditionalProxies.AdditionalProxy.Add(proxy);
			reader.MoveToElement();
		}
		
		private void AddDataConnections(XmlReader reader)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (string.Equals(reader.Name, "DataConnection", StringComparison.OrdinalIgnoreCase))
						{
							DataConnection dataConnection = new DataConnection();
							dataConnection.ReadXml(reader);
							_dataConnections.Add(dataConnection);
						}
						break;
					case XmlNodeType.EndElement:
						// Returns at </DataConnections>, because each DataConnection.ReadXml has
						// already consumed its own closing tag, or had none when empty.
						return;
				}
			}
		}
		#endregion
		#region Validation Logic
		public void Validate()
		{
            // Proxy URLs are checked first, so a malformed proxy URL is reported even when there
            // are no connections.
            ValidateAllProxyInfo();
			if(NoDataConnections())
			{
				throw new AlfaDataGetterException(
                        ExtensionsTr.Tr(Constants.Messages.Warning.AWS_NO_DATA_CONNECTIONS));
			}

			if(!AnyActiveDataConnections())
			{
				throw new AlfaDataGetterException(
                        ExtensionsTr.Tr(Constants.Messages.Warning.AWS_NO_ACTIVE_DATA_CONNECTIONS));
			}

			ValidateActiveDataConnections();
		}

		private bool NoDataConnections()
		{
			return DataConnections.Count() == 0;
		}

		private bool AnyActiveDataConnections()
		{
			return _dataConnections.Any(dc => dc.IsActive == true);
		}
		
        #region Proxy Info Validation
        private void ValidateAllProxyInfo()
        {
            ValidateDefaultProxy();
            ValidateAdditionalProxies();
        }

        private void ValidateDefaultProxy()
        {
            try
            {
                // Having no default proxy is allowed; only a non-empty URL has to parse.
                if (string.IsNullOrEmpty(_proxy.Url))
                {
                    return;
                }
                var uri = new Uri(Proxy.Url);
                
            }
            catch (UriFormatException)
            {
                throw new AlfaDataGetterException(
                        ExtensionsTr.Tr(Constants.Messages.Error.InvalidDefaultProxyUrlFormat));
            }
        }

        private void ValidateAdditionalProxies()
        {
            if (_proxy.AdditionalProxies == null || _proxy.AdditionalProxies.AdditionalProxy == null)
            {
                return;
            }

            foreach (AdditionalProxyInfo additionalProxyInfo in _proxy.AdditionalProxies.AdditionalProxy)
            {
                try
                {
                    // A missing Url becomes "", which Uri rejects, so every additional proxy needs
                    // a parseable URL. The first failure stops validation and names that proxy.
                    var uri = new Uri(additionalProxyInfo.Url ?? string.Empty);
                }
                catch (UriFormatException)
                {
                    throw new AlfaDataGetterException(
                        String.Format(ExtensionsTr.Tr(Constants.Messages.Error.InvalidAdditionalProxyUrlFormat), additionalProxyInfo.Name));
                }
            }
        }
        #endregion
     
        private void ValidateActiveDataConnections()
		{
			// A heading line goes in first; the list is thrown only if some connection turned out
			// invalid.
			_errorMessages.Add(ExtensionsTr.Tr(Constants.Messages.Error.AWS_INVALID_DATA_CONNECTIONS));

			foreach(var dataConnection in GetActiveDataConnections())
			{
				ValidateDataConnection(dataConnection);
			}

			// Counts every connection, but only the active ones were validated above.
			if(AnyInvalidDataConnections())
			{
				throw new AlfaDataGetterException(string.Join(Environment.NewLine, _errorMessages));
			}
		}

		private bool AnyInvalidDataConnections()
		{
			return _dataConnections
				.Where(dc => dc.IsValid == false)
				.Count() > 0;
		}

		public IEnumerable<DataConnection> GetActiveDataConnections()
		{
			// The Where query is deferred, so each enumeration reflects the list's current
			// contents.
			return _dataConnections.Where(dc => dc.IsActive == true);
		}

		private void ValidateDataConnection(DataConnection dataConnection)
		{
			var errorMessages = new List<string>();
			// The per-connection list starts with a heading naming the connection and is merged
			// into _errorMessages only when a check cleared IsValid.
			errorMessages.Add(String.Format(ExtensionsTr.Tr(Messages.Error.AWS_INVALID_DATA_CONNECTION), dataConnection.Name));

			ValidateProxyName(dataConnection, errorMessages);
			ValidateServerVariables(dataConnection, errorMessages);

			if(!dataConnection.IsValid)
			{
				_errorMessages.AddRange(errorMessages);
			}
		}

		private void ValidateProxyName(DataConnection dataConnection, IList<string> errorMessages)
		{
			// No proxy, or "none" in any case, needs no lookup; any other name must be found by
			// GetAdditionalProxy, and a null result marks the connection invalid.
			if (string.IsNullOrEmpty(dataConnection.Proxy) || dataConnection.Proxy.ToLower().Equals("none")) 
			{
				return;
			}

			if(Proxy.GetAdditionalProxy(dataConnection.Proxy) == null)
			{
				dataConnection.IsValid = false;
				errorMessages.Add(String.Format(ExtensionsTr.Tr(Messages.Error.InvalidProxyName), dataConnection.Proxy));
			}
		}

		private void ValidateServerVariables(DataConnection dataConnection, IList<string> errorMessages)
		{
			// For each forbidden substring, the else-if chain reports only the first of
			// AWSAccessKey, AWSSecretKey and AWSAccount that contains it. With "$V" in both the
			// key and the account, only the key is named. Checking for the formatted message stops
			// the same field being listed twice when several substrings match it. The fields
			// tested must be non-null.
			foreach(string invalidVar in _invalidServerVars)
			{
				if (dataConnection.AWSAccessKey.Contains(invalidVar))
				{
					if(!errorMessages.Contains(String.Format(ExtensionsTr.Tr(Messages.Error.AWS_INVALID_SERVER_VARIABLE), dataConnection.AWSAccessKey, "AWSAccessKey")))
					{
						errorMessages.Add(String.Format(ExtensionsTr.Tr(Messages.Error.AWS_INVALID_SERVER_VARIABLE), dataConnection.AWSAccessKey, "AWSAccessKey"));
						dataConnection.IsValid = false;
					}
				}
				else if (dataConnection.AWSSecretKey.Contains(invalidVar))
				{
					if(!errorMessages.Contains(String.Format(ExtensionsTr.Tr(Messages.Error.AWS_INVALID_SERVER_VARIABLE), dataConnection.AWSSecretKey, "AWSSecretKey")))
					{
						errorMessages.Add(String.Format(ExtensionsTr.Tr(Messages.Error.AWS_INVALID_SERVER_VARIABLE), dataConnection.AWSSecretKey, "AWSSecretKey"));
						dataConnection.IsValid = false;
					}
				}
				else if (dataConnection.AWSAccount.Contains(invalidVar))
				{
					if(!errorMessages.Contains(String.Format(ExtensionsTr.Tr(Messages.Error.AWS_INVALID_SERVER_VARIABLE), dataConnection.AWSAccount, "AWSAccount")))
					{
						errorMessages.Add(String.Format(ExtensionsTr.Tr(Messages.Error.AWS_INVALID_SERVER_VARIABLE), dataConnection.AWSAccount, "AWSAccount"));
						dataConnection.IsValid = false;
					}
				}
			}
		}
		#endregion
	}
}
