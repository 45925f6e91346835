/*
 * Holds the inventory filters of one data connection, each stored as a Filter element under
 * Inventory.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    [XmlRoot(ElementName = "Inventory")]
    public class Inventory
    {
        [XmlElement("Filter")]
        public List<FilterV2> Filter { get; set; } = new List<FilterV2>();
    }
}
