/*
 * Holds one configuration's name and its dependency text as attributes of a ConfigInfo element.
 * AlfaMultiConfigManager.ReadXml builds one per ConfigInfo child and treats an empty Dependencies
 * as marking the primary configuration.
 */
using System.Text;
using System.Xml;
using QuanoLix;
using System.Data;

namespace AlfaCore
{
    public class AlfaMMConfigInfo: IAlfaXmlSerializable
    {
        public const string XMLTAG = "ConfigInfo";

        public string XmlElementTag { get { return XMLTAG; } }

        public string Name { get; set; } = "";
        public string Dependencies { get; set; } = "";

        public void ReadXml(XmlReader xmlReader)
        {
            Name = XmlSerializableUtils.GetString(xmlReader, "Name");
            Dependencies = XmlSerializableUtils.GetString(xmlReader, "Dependencies");
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Both attributes are always written, even when empty, so an empty Dependencies reads
            // back as primary.
            xmlWriter.WriteStartElement(XMLTAG);

            xmlWriter.WriteAttributeString("Name", this.Name);
            xmlWriter.WriteAttributeString("Dependencies", this.Dependencies);

            xmlWriter.WriteEndElement();
        }
    }
}
