// Stand-in for ComponentSpace.Saml2.Metadata.KeyDescriptor (not served by NuGet): md:KeyDescriptor
// with its use attribute and the ds:KeyInfo element as XML.
using System.Xml;

namespace ComponentSpace.Saml2.Metadata
{
    public class KeyDescriptor
    {
        /// <summary>"signing", "encryption" or null for both.</summary>
        public string Use { get; set; }

        public XmlElement KeyInfo { get; set; }

        internal XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = MetadataXml.CreateElement(document, "KeyDescriptor");
            MetadataXml.SetOptional(element, "use", Use);
            if (KeyInfo != null)
            {
                element.AppendChild(document.ImportNode(KeyInfo, true));
            }
            return element;
        }

        internal static KeyDescriptor Load(XmlElement element)
        {
            var keyDescriptor = new KeyDescriptor { Use = MetadataXml.GetOptional(element, "use") };
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement childElement && child.LocalName == "KeyInfo" && child.NamespaceURI == MetadataXml.XmlDSigNamespace)
                {
                    keyDescriptor.KeyInfo = childElement;
                    break;
                }
            }
            return keyDescriptor;
        }
    }
}
