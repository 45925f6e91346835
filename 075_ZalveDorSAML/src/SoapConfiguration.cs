using QuanoLix;
using AlfaCore;
using System.Xml;

namespace ZalveDor.SAML
{
    /// <summary>
    /// Soap binding configuration
    /// </summary>
    [Serializable]
    public class SoapConfiguration
    {
        /// <summary>
        /// The partner identity provider name.
        /// </summary>
        public string PartnerIdentityProviderName;


        /// <summary>
        /// Location of the partner's SOAP single logout endpoint.
        /// </summary>
        public string SoapSloBackendUrl;

        /// <summary>
        /// Always written as this fixed URN. The constructor does not read it back.
        /// </summary>
        public readonly string SoapSloBackendBinding = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP";
        /// <summary>
        /// Initializes a new instance of the <see cref="SoapConfiguration" /> class.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        public SoapConfiguration(XmlElement xmlElement)
        {
            CheckElementName(xmlElement, "SoapBackendConfiguration", "urn:briritor:SAML:2.0:configuration");

            // Only the first matching child is read, and further ones are ignored.
            XmlElement xmlPartner = GetOptionalChildElement(xmlElement, "PartnerIdentityProvider", "urn:briritor:SAML:2.0:configuration");

            if (xmlPartner == null)
            {
                throw new Exception(Tr.Translate("A partner service provider must be configured."));
            }

            // Missing or empty attributes become null.
            this.PartnerIdentityProviderName = GetOptionalAttribute(xmlPartner, "PartnerIdentityProviderName", null);
            this.SoapSloBackendUrl = GetOptionalAttribute(xmlPartner, "SoapSloBackendUrl", null);
            // The log entry is written before validation, so it also appears when the constructor
            // then throws.
            LogHelper.WriteInfo(LogSubjects.Authentication, "The partner identity provider " + PartnerIdentityProviderName + " has been added.");

            // The configuration is rejected if either value is blank.
            if (string.IsNullOrWhiteSpace(SoapSloBackendUrl) || string.IsNullOrWhiteSpace(PartnerIdentityProviderName))
            {
                throw new Exception(Tr.Translate("A partner service provider must be configured."));
            }
        }

        /// <summary>
        /// Get the value of an optional attribute.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="defaultValue">The default value if the attribute is empty.</param>
        /// <returns>The value of an optional attribute.</returns>
        static public string GetOptionalAttribute(XmlElement xmlElement, string attributeName, string defaultValue)
        {
            // GetAttribute returns an empty string for a missing attribute, so missing and empty
            // both yield defaultValue.
            string value = xmlElement.GetAttribute(attributeName);

            if (string.IsNullOrEmpty(value))
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoapConfiguration"/> class.
        /// </summary>
        public SoapConfiguration()
        {
            // With these empty values, ToXml writes the PartnerIdentityProvider element without
            // attributes.
            this.SoapSloBackendUrl = "";
            this.PartnerIdentityProviderName = "";
        }

        /// <summary>
        /// Get the child elements with a specific local name and namespace.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <param name="localName">The local name.</param>
        /// <param name="namespaceUri">The namespace.</param>
        /// <returns>The child XML elements.</returns>
        static public XmlNodeList GetChildElements(XmlElement xmlElement, string localName, string namespaceUri)
        {
            // localName and namespaceUri go into quoted XPath literals, so they must not contain a
            // single quote. Only direct children are matched.
            return xmlElement.SelectNodes($"*[local-name(.) = '{localName}' and namespace-uri(.) = '{namespaceUri}']");
        }

        /// <summary>
        /// Get the optional child element with a specific local name and namespace.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <param name="localName">The local name.</param>
        /// <param name="namespaceUri">The namespace.</param>
        /// <returns>The optional child XML element.</returns>
        static public XmlElement GetOptionalChildElement(XmlElement xmlElement, string localName, string namespaceUri)
        {
            return (XmlElement)xmlElement.SelectSingleNode($"*[local-name(.) = '{localName}' and namespace-uri(.) = '{namespaceUri}']");
        }

        /// <summary>
        /// Check the element name.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <param name="localName">The local name.</param>
        /// <param name="namespaceUri">The namespace.</param>
        static public void CheckElementName(XmlElement xmlElement, string localName, string namespaceUri)
        {
            // The namespace is compared before the local name, and both comparisons are ordinal
            // and case-sensitive.
            if (xmlElement.NamespaceURI != namespaceUri)
            {
                throw new Exception($"The XML element {xmlElement.LocalName} with namespace {xmlElement.NamespaceURI} is invalid.");
            }

            if (xmlElement.LocalName != localName)
            {
                throw new Exception("The XML element " + xmlElement.LocalName + " is invalid. The expected element name is " + localName);
            }
        }

        /// <summary>
        /// Get the SOAP configuration as XML.
        /// </summary>
        /// <returns>The XML element.</returns>
        public XmlElement ToXml()
        {
            XmlDocument xmlDocument = new XmlDocument
            {
                PreserveWhitespace = true,
                XmlResolver = null
            };

            XmlElement xmlRoot = xmlDocument.CreateElement("SoapBackendConfiguration", "urn:briritor:SAML:2.0:configuration");
            xmlDocument.AppendChild(xmlRoot);

            XmlElement xmlPartner = xmlDocument.CreateElement("PartnerIdentityProvider", "urn:briritor:SAML:2.0:configuration");
            // If either value is empty, the element is written bare, and reading it back makes the
            // constructor throw.
            if (!string.IsNullOrEmpty(this.PartnerIdentityProviderName) && !String.IsNullOrEmpty(this.SoapSloBackendUrl))  // Nur wenn PartnerIdentityProvider und URL vorhanden sind, werden die Attribute geschrieben.
            {
                xmlPartner.SetAttribute("PartnerIdentityProviderName", this.PartnerIdentityProviderName);
                xmlPartner.SetAttribute("SoapSloBackendUrl", this.SoapSloBackendUrl);
                xmlPartner.SetAttribute("SoapSloBackendBinding", SoapSloBackendBinding);
            }
            xmlRoot.AppendChild(xmlPartner);

            // The element belongs to a new document and must be imported before it is added to
            // another one.
            return xmlDocument.DocumentElement;
        }
    }
}
