/*
 * Represents one entry of a widget as a class name plus a list of mapped properties, read and
 * written as an AlfaWidgetItem XML element. Inherited attribute values and the class name sit on
 * the start tag, and the mapped properties follow as child elements. The item derives from the
 * mapped-property type and reuses its attribute reading and writing, while its own tag constant
 * hides the base one. Public constants hold class and property names for indicator values and for
 * a workbench configuration unit.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace QuanoLix.Widgets
{
    public class AlfaWidgetItem : AlfaWidgetItemMappedProperty, IAlfaXmlSerializable
    {
        /// <summary>
        /// Declared new so this element is written and recognised under its own tag, while
        /// AlfaWidgetItemMappedProperty.XMLTAG still names the child elements.
        /// </summary>
        public new const string XMLTAG = "AlfaWidgetItem";

        public const string IndicatorClassName = "Indicator";
        public const string IndicatorValuePropertyName = "Value";
        public const string IndicatorSemanticValuePropertyName = "SemanticValue";
        /// <summary>
        /// Static fields rather than const because string.Join is not a compile-time constant; they
        /// evaluate to "Indicator.Value" and "Indicator.SemanticValue".
        /// </summary>
        public static string IndicatorValueWithClassName = string.Join(".", IndicatorClassName, IndicatorValuePropertyName);
        public static string IndicatorSemanticValueWithClassName = string.Join(".", IndicatorClassName, IndicatorSemanticValuePropertyName);

        public const string IndicatorThresholdCaptionPropertyName = "<Threshold Caption>";

        public const string DataworkBenchConfigurationClassName = "CntxDataworkBenchCard";
        public const string DataworkBenchConfigurationUnitPropertyName = "Unit";

        String IAlfaXmlSerializable.XmlElementTag
        {
            get { return XMLTAG; }
        }

        void IAlfaXmlSerializable.ReadXml(XmlReader xmlReader)
        {
            // Clearing first makes a reread replace the properties instead of appending to them.
            this.MappedProperties.Clear();
            this.ReadAttributeValues(xmlReader);
            this.ClassName = XmlSerializableUtils.GetString(xmlReader, "ClassName");
            // A self-closing item has no property children and leaves the reader on its own tag.
            if (!xmlReader.IsEmptyElement)
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                if (xmlReader.Name == AlfaWidgetItemMappedProperty.XMLTAG)
                                {
                                    AlfaWidgetItemMappedProperty aMappedProperty = new AlfaWidgetItemMappedProperty();
                                    (aMappedProperty as IAlfaXmlSerializable).ReadXml(xmlReader);
                                    MappedProperties.Add(aMappedProperty);
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            {
                                // Only the item's own end tag stops the loop; end tags of nested
                                // property elements fall through and reading continues.
                                if (xmlReader.Name == AlfaWidgetItem.XMLTAG)
                                    return;
                            }
                            break;
                    }
                }
        }

        void IAlfaXmlSerializable.WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(AlfaWidgetItem.XMLTAG);
            this.WriteAttributeValues(xmlWriter);
            XmlSerializableUtils.WriteString(xmlWriter, "ClassName", this.ClassName);
            // Children are written after the attributes and class name, in the order ReadXml reads
            // them.
            if (MappedProperties.Any())
                foreach (AlfaWidgetItemMappedProperty anMProperty in MappedProperties)
                {
                    (anMProperty as IAlfaXmlSerializable).WriteXml(xmlWriter);
                }
            xmlWriter.WriteEndElement();
        }

        public String ClassName { get; set; } = string.Empty;

        public List<AlfaWidgetItemMappedProperty> MappedProperties = new List<AlfaWidgetItemMappedProperty>();
    }

    public class AlfaWidgetItemArray : List<AlfaWidgetItem>
    {
        public AlfaWidgetItemArray() : base()
        {
        }
    }
}
