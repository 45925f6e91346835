// Stand-in for ComponentSpace.Saml2.Metadata.RoleDescriptorType (not served by NuGet): the
// protocolSupportEnumeration attribute and the key descriptors every role descriptor has.
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata
{
    public abstract class RoleDescriptorType
    {
        public string ProtocolSupportEnumeration { get; set; }

        public IList<KeyDescriptor> KeyDescriptors { get; set; } = new List<KeyDescriptor>();

        internal abstract XmlElement ToXml(XmlDocument document);

        protected XmlElement CreateRoleElement(XmlDocument document, string localName)
        {
            XmlElement element = MetadataXml.CreateElement(document, localName);
            element.SetAttribute("protocolSupportEnumeration", ProtocolSupportEnumeration ?? string.Empty);
            foreach (KeyDescriptor keyDescriptor in KeyDescriptors)
            {
                element.AppendChild(keyDescriptor.ToXml(document));
            }
            return element;
        }

        protected void LoadRole(XmlElement element)
        {
            ProtocolSupportEnumeration = element.GetAttribute("protocolSupportEnumeration");
            foreach (XmlNode child in element.ChildNodes)
            {
                if (MetadataXml.Is(child, "KeyDescriptor"))
                {
                    KeyDescriptors.Add(KeyDescriptor.Load((XmlElement)child));
                }
            }
        }

        protected static void AddEndpoints<T>(XmlDocument document, XmlElement parent, IEnumerable<T> endpoints, string localName) where T : EndpointType
        {
            foreach (T endpoint in endpoints)
            {
                parent.AppendChild(endpoint.ToXml(document, localName));
            }
        }

        protected static void LoadEndpoints<T>(XmlElement parent, IList<T> endpoints, string localName) where T : EndpointType, new()
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (MetadataXml.Is(child, localName))
                {
                    var endpoint = new T();
                    endpoint.Load((XmlElement)child);
                    endpoints.Add(endpoint);
                }
            }
        }
    }
}
