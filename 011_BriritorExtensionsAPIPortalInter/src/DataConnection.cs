/*
 * A named data connection with its Import elements. An execution instruction's comma list keeps or
 * drops these by Name.
 */
using System.Collections.Generic;

using System.Xml.Serialization;

namespace Briritor.Extensions.APIPortalInterface
{
    [XmlRoot(ElementName = "DataConnection")]
    public class DataConnection
    {
        [XmlElement(ElementName = "Import")]
        public List<Import> Import { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
    }
}
