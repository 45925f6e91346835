/*
 * XML-serializable filter model: a FilterGroup holds Filters sets, and each set holds Filter
 * entries pairing an attributeName with a value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Briritor.Extensions.APIGatewayInterface.Config.Models
{
    [XmlRoot(ElementName = "Filter")]
    public class Filter
    {
        [XmlAttribute(AttributeName ="attributeName")]
        public string AttributeName { get; set; }
        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
    }


    [XmlRoot(ElementName = "Filters")]
    public class Filters
    {
        [XmlElement(ElementName = "Filter")]
        public List<Filter> Filter { get; set; }
        [XmlAttribute(AttributeName = "Condition")]
        public string Condition { get; set; } = "AND";
    }


    [XmlRoot(ElementName = "FilterGroup")]
    public class FilterGroup
    {
        [XmlElement(ElementName = "Filters")]
        public List<Filters> Filters { get; set; }
        [XmlAttribute(AttributeName = "Condition")]
        public string Condition { get; set; } = "OR";
    }
}
