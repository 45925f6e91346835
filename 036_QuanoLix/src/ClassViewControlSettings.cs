/*
 * Holds one view-control entry (name, selector and access right) and moves it to and from XML.
 * ReadXml takes the three values from the reader's current element, then advances past that
 * element's content. WriteXml writes the values inside a single element.
 */
using System.Xml;

namespace QuanoLix
{
    public class ClassViewControlSettings : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ViewControlSetting";

        public string XmlElementTag => XMLTAG;
        /// <summary>
        /// True whenever AccessRight is the default Access, even if Name or Selector are set.
        /// </summary>
        public bool IsEmpty => AccessRight == ViewAccessRight.Access;

        public string Name { get; set; } = "";
        public string Selector { get; set; } = "";
        public ViewAccessRight AccessRight { get; set; } = ViewAccessRight.Access;

        public void ReadXml(XmlReader xmlReader)
        {
            Name = XmlSerializableUtils.GetString(xmlReader, "Name");
            AccessRight = XmlSerializableUtils.GetEnum(xmlReader, "AccessRight", ViewAccessRight.Access);
            Selector = XmlSerializableUtils.GetString(xmlReader, "Selector");

            // A self-closing element has no end tag, so the loop below would read past it into
            // following nodes.
            if (xmlReader.IsEmptyElement)
                return;

            // Stops on the first end tag, leaving the reader there.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);

            XmlSerializableUtils.WriteString(xmlWriter, "Name", Name, false);
            XmlSerializableUtils.WriteEnum(xmlWriter, "AccessRight", AccessRight);
            XmlSerializableUtils.WriteString(xmlWriter, "Selector", Selector, false);

            xmlWriter.WriteEndElement();
        }
    }
}
