/*
 * Groups several Filters sets under a Condition, which defaults to "OR" when the XML attribute is
 * absent.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIPortalInterface
{
    [XmlRoot(ElementName = "FilterGroup")]
    public class FilterGroup
    {
        [XmlElement(ElementName = "Filters")]
        public List<Filters> Filters { get; set; }
        [XmlAttribute(AttributeName = "Condition")]
        public string Condition { get; set; } = "OR";
    }
}
