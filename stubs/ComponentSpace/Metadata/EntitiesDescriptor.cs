// Stand-in for ComponentSpace.Saml2.Metadata.EntitiesDescriptor (not served by NuGet):
// md:EntitiesDescriptor, a group of entity descriptors (nested groups are flattened on reading).
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata
{
    public class EntitiesDescriptor
    {
        internal const string ElementName = "EntitiesDescriptor";

        public EntitiesDescriptor()
        {
        }

        public EntitiesDescriptor(XmlElement element)
        {
            MetadataXml.Expect(element, ElementName);
            Load(element);
        }

        public IList<EntityDescriptor> EntityDescriptors { get; set; } = new List<EntityDescriptor>();

        public static bool IsValid(XmlElement element)
        {
            return element != null && MetadataXml.Is(element, ElementName);
        }

        public XmlElement ToXml()
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            XmlElement element = MetadataXml.CreateElement(document, ElementName);
            document.AppendChild(element);
            foreach (EntityDescriptor entityDescriptor in EntityDescriptors)
            {
                element.AppendChild(entityDescriptor.ToXml(document));
            }
            return element;
        }

        private void Load(XmlElement element)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                if (MetadataXml.Is(child, EntityDescriptor.ElementName))
                {
                    EntityDescriptors.Add(new EntityDescriptor((XmlElement)child));
                }
                else if (MetadataXml.Is(child, ElementName))
                {
                    Load((XmlElement)child);
                }
            }
        }
    }
}
