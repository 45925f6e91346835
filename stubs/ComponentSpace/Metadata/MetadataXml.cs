// Stand-in helper for the ComponentSpace SAML metadata model (not served by NuGet): the names and
// small reading/writing steps of SAML 2.0 metadata XML (urn:oasis:names:tc:SAML:2.0:metadata).
using System;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata
{
    internal static class MetadataXml
    {
        internal const string Namespace = "urn:oasis:names:tc:SAML:2.0:metadata";
        internal const string Prefix = "md";
        internal const string XmlDSigNamespace = "http://www.w3.org/2000/09/xmldsig#";

        internal static XmlElement CreateElement(XmlDocument document, string localName)
        {
            return document.CreateElement(Prefix, localName, Namespace);
        }

        internal static void SetOptional(XmlElement element, string name, string value)
        {
            if (value != null)
            {
                element.SetAttribute(name, value);
            }
        }

        internal static void SetOptional(XmlElement element, string name, bool? value)
        {
            if (value.HasValue)
            {
                element.SetAttribute(name, XmlConvert.ToString(value.Value));
            }
        }

        internal static string GetOptional(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }

        internal static bool? GetOptionalBoolean(XmlElement element, string name)
        {
            string value = GetOptional(element, name);
            return value == null ? (bool?)null : XmlConvert.ToBoolean(value.Trim());
        }

        internal static bool Is(XmlNode node, string localName)
        {
            return node is XmlElement && node.LocalName == localName && node.NamespaceURI == Namespace;
        }

        internal static void Expect(XmlElement element, string localName)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            if (!Is(element, localName))
            {
                throw new XmlException($"Expected the SAML metadata element {localName}, found {element.Name}.");
            }
        }
    }
}
