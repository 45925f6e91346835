/*
 * A set of Filter entries under a Condition, which defaults to "AND" when the XML attribute is
 * absent.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIPortalInterface
{
    [XmlRoot(ElementName = "Filters")]
    public class Filters
    {
        [XmlElement(ElementName = "Filter")]
        public List<Filter> Filter { get; set; }
        [XmlAttribute(AttributeName = "Condition")]
        public string Condition { get; set; } = "AND";
    }
}
