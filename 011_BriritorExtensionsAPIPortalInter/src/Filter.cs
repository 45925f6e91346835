/*
 * One name and value pair, read from the lowercase attributeName and value XML attributes.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.APIPortalInterface
{
    [XmlRoot(ElementName = "Filter")]
    public class Filter
    {
        [XmlAttribute(AttributeName = "attributeName")]
        public string AttributeName { get; set; }
        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
    }
}
