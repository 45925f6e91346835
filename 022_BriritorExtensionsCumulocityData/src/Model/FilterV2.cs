using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// An inventory filter: the values are OR-ed (fragment types, types or group names).
    /// </summary>
    [XmlRoot(ElementName = "Filter")]
    public class FilterV2
    {
        [XmlAttribute(AttributeName = "Type")]
        public FilterTypeValues Type { get; set; }

        [XmlElement("Value")]
        public List<string> Value { get; set; } = new List<string>();
    }
}
