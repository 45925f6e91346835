// Stand-in for ComponentSpace.Saml2.Metadata.EntityDescriptor (not served by NuGet): md:EntityDescriptor
// with its IdP and SP descriptors, read from and written to SAML 2.0 metadata XML with System.Xml.
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata
{
    public class EntityDescriptor
    {
        internal const string ElementName = "EntityDescriptor";

        public EntityDescriptor()
        {
        }

        public EntityDescriptor(XmlElement element)
        {
            MetadataXml.Expect(element, ElementName);
            EntityID = new EntityIDType { Uri = element.GetAttribute("entityID") };
            foreach (XmlNode child in element.ChildNodes)
            {
                if (MetadataXml.Is(child, IdpSsoDescriptor.ElementName))
                {
                    IdpSsoDescriptors.Add(IdpSsoDescriptor.Load((XmlElement)child));
                }
                else if (MetadataXml.Is(child, SpSsoDescriptor.ElementName))
                {
                    SpSsoDescriptors.Add(SpSsoDescriptor.Load((XmlElement)child));
                }
            }
        }

        public EntityIDType EntityID { get; set; }

        public IList<IdpSsoDescriptor> IdpSsoDescriptors { get; set; } = new List<IdpSsoDescriptor>();

        public IList<SpSsoDescriptor> SpSsoDescriptors { get; set; } = new List<SpSsoDescriptor>();

        public static bool IsValid(XmlElement element)
        {
            return element != null && MetadataXml.Is(element, ElementName);
        }

        public XmlElement ToXml()
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            XmlElement element = ToXml(document);
            document.AppendChild(element);
            return element;
        }

        public XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = MetadataXml.CreateElement(document, ElementName);
            element.SetAttribute("entityID", EntityID?.Uri ?? string.Empty);
            foreach (IdpSsoDescriptor descriptor in IdpSsoDescriptors)
            {
                element.AppendChild(descriptor.ToXml(document));
            }
            foreach (SpSsoDescriptor descriptor in SpSsoDescriptors)
            {
                element.AppendChild(descriptor.ToXml(document));
            }
            return element;
        }
    }
}
