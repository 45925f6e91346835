/*
 * Maps an alias's server options into Graph HTTP proxy settings and Azure app-registration
 * settings, and moves both between XML and objects. Each CreateFromAlias copies the stored values.
 * When asked, it also passes each non-empty value through the alias's server-variable
 * substitution; empty values stay empty. ReadXml and WriteXml work as a pair. With the encrypted
 * flag set, the password or client secret is encrypted on write and decrypted on read, while the
 * other attributes stay plain. Empty values are left out of the written element, so a reader sees
 * them as missing attributes.
 */
using System;
using QuanoLix;
using System.Xml;

namespace AlfaCore
{
    /// <summary>
    /// Loads all HTTP Proxy settigns from an alias object
    /// </summary>
    public static class AlfaMSGraphHttpProxy
    {
        /// <summary>
        /// Copies the four text settings first, then substitutes server variables, reading each
        /// value again from the source rather than from the copy. Bypassonlocal is copied unchanged
        /// either way. Pass false to get the raw stored values.
        /// </summary>
        public static AlfaHttpProxy CreateFromAlias(AlfaMSAlias anAlias, Boolean bApplyServerVars = true)
        {
            var retVal = new AlfaHttpProxy();

            var source = anAlias.ServerOptions.MSGraphProxy;

            retVal.Domain = source.Domain;
            retVal.User = source.User;
            retVal.Psw = source.Psw;
            retVal.Url = source.Url;

            if (bApplyServerVars)
            {
                // Substitution runs only on non-empty values, so an unset domain stays empty
                // instead of going through ApplyServerVarsTo.
                if (!String.IsNullOrEmpty(retVal.Domain))
                {
                    retVal.Domain = anAlias.ApplyServerVarsTo(source.Domain);
                }

                if (!String.IsNullOrEmpty(retVal.User))
                {
                    retVal.User = anAlias.ApplyServerVarsTo(source.User);
                }

                if (!String.IsNullOrEmpty(retVal.Psw))
                {
                    retVal.Psw = anAlias.ApplyServerVarsTo(source.Psw);
                }

                if (!String.IsNullOrEmpty(retVal.Url))
                {
                    retVal.Url = anAlias.ApplyServerVarsTo(source.Url);
                }
            }

            retVal.Bypassonlocal = source.Bypassonlocal;

            return retVal;
        }

        /// <summary>
        /// Checks if a proxy is not empty (undefined)
        /// </summary>
        public static Boolean IsProxyDefined(AlfaHttpProxy aProxy)
        {
            if (aProxy == null)
                return false;

            // A proxy counts as defined when it has a user or a URL. One that has only a domain, a
            // password or the bypass flag is treated as empty.
            return (!String.IsNullOrEmpty(aProxy.User) || !String.IsNullOrEmpty(aProxy.Url));
        }

        /// <summary>
        /// Loads HTTP configuration. If encrypted, the configuration is decrypted
        /// </summary>
        public static AlfaHttpProxy ReadXml(XmlReader aReader, Boolean bEncrypted)
        {
            var proxy = new AlfaHttpProxy();
            proxy.ReadXml(aReader);
            // Only a non-empty password is decrypted; an empty one is left as read.
            if (bEncrypted && !String.IsNullOrEmpty(proxy.Psw))
            {
                proxy.Psw = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(proxy.Psw, "");
            }
            return proxy;
        }

        /// <summary>
        /// Write HTTP proxy configuration into XML. Encrypt it if necessary.
        /// </summary>
        public static void WriteXml(AlfaXmlWriter writer, AlfaHttpProxy aProxy, Boolean bEncrypted)
        {
            writer.WriteStartElement("Proxy");
            if (!String.IsNullOrEmpty(aProxy.Url))
            {
                writer.WriteAttributeString("url", aProxy.Url);
            }

            if (!String.IsNullOrEmpty(aProxy.User))
            {
                writer.WriteAttributeString("user", aProxy.User);
            }

            if (!String.IsNullOrEmpty(aProxy.Psw))
            {
                // The password is the only attribute that is ever encrypted; url, user and domain
                // are written as plain text.
                writer.WriteAttributeString("psw", bEncrypted ? QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(aProxy.Psw) : aProxy.Psw);
            }

            if (!String.IsNullOrEmpty(aProxy.Domain))
            {
                writer.WriteAttributeString("domain", aProxy.Domain);
            }

            // Unlike the other attributes, bypassonlocal is always written, as the XML boolean
            // text true or false.
            writer.WriteAttributeString("bypassonlocal", XmlConvert.ToString(aProxy.Bypassonlocal));
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// When an App registration in MS Teams portal is configured, it needs a ClientID and an accompanying ClientSecret.
    /// </summary>
    [Serializable]
    public class AzureAppConfig
    {
        public const string XMLTAG = "AzureAppConfig";

        private string _clientID = "";
        private string _clientSecret = "";
        private string _tenantID = "";
        /// <summary>
        /// Client ID or Application ID from Azure configuration portal
        /// </summary>
        public string ClientID
        {
            get { return _clientID; }
            set { _clientID = value; }
        }

        /// <summary>
        /// Private Client Secret created within the App Registration
        /// </summary>
        public string ClientSecret
        {
            get { return _clientSecret; }
            set { _clientSecret = value; }
        }
        /// <summary>
        /// Your Azure Active Directory tenant ID
        /// </summary>
        public string TenantID
        {
            get { return _tenantID; }
            set { _tenantID = value; }
        }

        /// <summary>
        /// Follows the same pattern as the proxy: TenantID, ClientID and ClientSecret are copied
        /// from the alias's AzureApp options. With bApplyServerVars set, each non-empty value is
        /// replaced by its server-variable-substituted form.
        /// </summary>
        public static AzureAppConfig CreateFromAlias(AlfaMSAlias anAlias, Boolean bApplyServerVars = true)
        {
            var retVal = new AzureAppConfig()
            {
                TenantID = anAlias.ServerOptions.AzureApp.TenantID,
                ClientID = anAlias.ServerOptions.AzureApp.ClientID,
                ClientSecret = anAlias.ServerOptions.AzureApp.ClientSecret,
            };

            if (bApplyServerVars)
            {
                if (!String.IsNullOrEmpty(retVal.TenantID))
                {
                    retVal.TenantID = anAlias.ApplyServerVarsTo(anAlias.ServerOptions.AzureApp.TenantID);
                }

                if (!String.IsNullOrEmpty(retVal.ClientID))
                {
                    retVal.ClientID = anAlias.ApplyServerVarsTo(anAlias.ServerOptions.AzureApp.ClientID);
                }

                if (!String.IsNullOrEmpty(retVal.ClientSecret))
                {
                    retVal.ClientSecret = anAlias.ApplyServerVarsTo(anAlias.ServerOptions.AzureApp.ClientSecret);
                }
            }

            return retVal;
        }

        public void ReadXml(XmlReader reader, Boolean bEncrypted)
        {
            // Attributes are matched by exact, case-sensitive name. Unknown attributes are
            // ignored, and missing ones keep their current value, which is empty for a new
            // instance.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                string attribute = reader.Name;

                if (attribute == "TenantID")
                {
                    _tenantID = reader.Value;
                }
                else if (attribute == "ClientID")
                {
                    _clientID = reader.Value;
                }
                else if (attribute == "ClientSecret")
                {
                    _clientSecret = reader.Value;
                    if (bEncrypted && !String.IsNullOrEmpty(_clientSecret))
                    {
                        _clientSecret = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(_clientSecret);
                    }
                }
            }

            // Moves from the attributes back to the element. For a non-empty element it then reads
            // forward until an end element, leaving the reader on it and skipping any content
            // before it.
            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
                { }
            }
        }

        public void WriteXml(AlfaXmlWriter writer, Boolean bEncrypted)
        {
            // Attributes are written only when non-empty, and when bEncrypted is set only the
            // client secret is encrypted. ReadXml reverses this when given the same flag.
            writer.WriteStartElement(XMLTAG);
            if (!string.IsNullOrEmpty(_clientID))
            {
                writer.WriteAttributeString("ClientID", _clientID);
            }
            if (!string.IsNullOrEmpty(_clientSecret))
            {
                writer.WriteAttributeString("ClientSecret", bEncrypted ? QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(_clientSecret) : _clientSecret);
            }
            if (!string.IsNullOrEmpty(_tenantID))
            {
                writer.WriteAttributeString("TenantID", _tenantID);
            }
            writer.WriteEndElement();
        }
    }
}
