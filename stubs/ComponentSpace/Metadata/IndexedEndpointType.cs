// Stand-in for ComponentSpace.Saml2.Metadata.IndexedEndpointType (not served by NuGet): an endpoint
// with the index and isDefault attributes.
using System.Xml;

namespace ComponentSpace.Saml2.Metadata
{
    public class IndexedEndpointType : EndpointType
    {
        public int Index { get; set; }

        public bool? IsDefault { get; set; }

        internal override XmlElement ToXml(XmlDocument document, string localName)
        {
            XmlElement element = base.ToXml(document, localName);
            element.SetAttribute("index", XmlConvert.ToString(Index));
            MetadataXml.SetOptional(element, "isDefault", IsDefault);
            return element;
        }

        internal override void Load(XmlElement element)
        {
            base.Load(element);
            string index = element.GetAttribute("index");
            Index = string.IsNullOrEmpty(index) ? 0 : XmlConvert.ToInt32(index.Trim());
            IsDefault = MetadataXml.GetOptionalBoolean(element, "isDefault");
        }
    }
}
