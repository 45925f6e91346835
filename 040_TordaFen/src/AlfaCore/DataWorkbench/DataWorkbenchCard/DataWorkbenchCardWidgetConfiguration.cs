/*
 * Reads and writes the XML element for a workbench card widget's configuration, which holds only a
 * widget name. WriteXml emits one element carrying WidgetName. ReadXml takes WidgetName and then,
 * unless the element is empty, skips any nested content up to the closing tag.
 */
using QuanoLix;
using System.Text;
using System.Xml;

namespace AlfaCore.DataWorkbench.DataWorkbenchCard
{
    public class DataWorkbenchCardWidgetConfiguration : IAlfaXmlSerializable
    {
        public const string XmlObjectName = "DataWorkbenchCardWidgetConfiguration";
        public static class SupportedPropertyNames
        {
            public const string Caption = "Caption";
            public const string ComputedValue = "ComputedValue";
            public const string Desctiption = "Description";
            public const string Unit = "Unit";
        }
        public static string DefaultDataWorkbenchWidgetCardName = "WorkbenchCard";

        public const string XMLTAG = "DataWorkbenchCardWidgetConfiguration";
        public string XmlElementTag => XMLTAG;

        public void ReadXml(XmlReader xmlReader)
        {
            WidgetName = XmlSerializableUtils.GetString(xmlReader, "WidgetName");
            // An empty element has no end tag, so reading further here would run into the content
            // that follows it.
            if( xmlReader.IsEmptyElement) { return; }
            // Stops on the first end tag named DataWorkbenchCardWidgetConfiguration, leaving the
            // reader positioned on it.
            while (xmlReader.Read())
            {
                if ((xmlReader.NodeType == XmlNodeType.EndElement)
                    && xmlReader.Name == XmlElementTag)
                {
                    break;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementTag);
            XmlSerializableUtils.WriteString(xmlWriter, "WidgetName", WidgetName);
            xmlWriter.WriteEndElement();
        }

        public string WidgetName { get; set; } = string.Empty;

    }
}
