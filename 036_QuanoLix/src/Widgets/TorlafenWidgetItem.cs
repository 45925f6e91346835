using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace QuanoLix.Widgets
{
    public class TorlafenWidgetItem : TorlafenWidgetItemMappedProperty, ITorlafenXmlSerializable
    {
        /// <summary>
        /// new hides the base class tag, so items and their mapped properties use different element
        /// names.
        /// </summary>
        public new const string XMLTAG = "TorlafenWidgetItem";

        public const string IndicatorClassName = "Indicator";
        public const string IndicatorValuePropertyName = "Value";
        public const string IndicatorSemanticValuePropertyName = "SemanticValue";
        /// <summary>
        /// Evaluates to "Indicator.Value"; the next field evaluates to "Indicator.SemanticValue".
        /// </summary>
        public static string IndicatorValueWithClassName = string.Join(".", IndicatorClassName, IndicatorValuePropertyName);
        public static string IndicatorSemanticValueWithClassName = string.Join(".", IndicatorClassName, IndicatorSemanticValuePropertyName);

        public const string IndicatorThresholdCaptionPropertyName = "<Threshold Caption>";

        public const string DataworkBenchConfigurationClassName = "CntxDataworkBenchCard";
        public const string DataworkBenchConfigurationUnitPropertyName = "Unit";

        String ITorlafenXmlSerializable.XmlElementTag
        {
            get { return XMLTAG; }
        }

        void ITorlafenXmlSerializable.ReadXml(XmlReader xmlReader)
        {
            // Cleared first so that reading replaces the mapped properties rather than appending
            // to them.
            this.MappedProperties.Clear();
            // Base attribute values are read before ClassName, in the same order WriteXml emits
            // them.
            this.ReadAttributeValues(xmlReader);
            this.ClassName = XmlSerializableUtils.GetString(xmlReader, "ClassName");
            if (!xmlReader.IsEmptyElement)
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                if (xmlReader.Name == TorlafenWidgetItemMappedProperty.XMLTAG)
                                {
                                    TorlafenWidgetItemMappedProperty aMappedProperty = new TorlafenWidgetItemMappedProperty();
                                    (aMappedProperty as ITorlafenXmlSerializable).ReadXml(xmlReader);
                                    MappedProperties.Add(aMappedProperty);
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            {
                                // Only the item's own end tag ends reading. End tags of nested
                                // mapped properties are passed over.
                                if (xmlReader.Name == TorlafenWidgetItem.XMLTAG)
                                    return;
                            }
                            break;
                    }
                }
        }

        void ITorlafenXmlSerializable.WriteXml(TorlafenXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(TorlafenWidgetItem.XMLTAG);
            // Base attribute values come before ClassName and the mapped properties, matching the
            // read order.
            this.WriteAttributeValues(xmlWriter);
            XmlSerializableUtils.WriteString(xmlWriter, "ClassName", this.ClassName);
            if (MappedProperties.Any())
                foreach (TorlafenWidgetItemMappedProperty anMProperty in MappedProperties)
                {
                    (anMProperty as ITorlafenXmlSerializable).WriteXml(xmlWriter);
                }
            xmlWriter.WriteEndElement();
        }

        public String ClassName { get; set; } = string.Empty;

        public List<TorlafenWidgetItemMappedProperty> MappedProperties = new List<TorlafenWidgetItemMappedProperty>();
    }

    public class TorlafenWidgetItemArray : List<TorlafenWidgetItem>
    {
        public TorlafenWidgetItemArray() : base()
        {
        }
    }
}
