// Stand-in for ComponentSpace.Saml2.Metadata.EndpointType (not served by NuGet): a metadata endpoint
// (Binding, Location, ResponseLocation attributes).
using System.Xml;

namespace ComponentSpace.Saml2.Metadata
{
    public class EndpointType
    {
        public string Binding { get; set; }

        public string Location { get; set; }

        public string ResponseLocation { get; set; }

        internal virtual XmlElement ToXml(XmlDocument document, string localName)
        {
            XmlElement element = MetadataXml.CreateElement(document, localName);
            element.SetAttribute("Binding", Binding ?? string.Empty);
            element.SetAttribute("Location", Location ?? string.Empty);
            MetadataXml.SetOptional(element, "ResponseLocation", ResponseLocation);
            return element;
        }

        internal virtual void Load(XmlElement element)
        {
            Binding = element.GetAttribute("Binding");
            Location = element.GetAttribute("Location");
            ResponseLocation = MetadataXml.GetOptional(element, "ResponseLocation");
        }
    }
}
