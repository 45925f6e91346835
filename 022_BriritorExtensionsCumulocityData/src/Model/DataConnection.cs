using System.Xml.Serialization;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// One set of managed objects read from a tenant, chosen by the inventory filters.
    /// </summary>
    [XmlRoot(ElementName = "DataConnection")]
    public class DataConnection
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// When set (and the configuration checks net change), only objects updated since the last
        /// run are read.
        /// </summary>
        [XmlAttribute(AttributeName = "Netchange")]
        public bool Netchange { get; set; }

        [XmlElement("Inventory")]
        public Inventory Inventory { get; set; } = new Inventory();
    }
}
