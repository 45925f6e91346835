/*
 * XML model for one style attribute. It holds a plain Value plus an optional nested
 * UIStyleAttributeValue, and GetValue prefers the nested one. WriteXml writes the scalar fields
 * and then the nested value element. ReadXml reads the scalars from the current element, then
 * scans child nodes up to its own end tag, filling the nested value from any UIStyleAttributeValue
 * element.
 */
using QuanoLix;
using System.Xml;
using System.Xml.Serialization;

namespace AlfaCore.UIThemes.Models
{
    public class UIStyleAttribute : UIModel
    {
        public const string XMLTAG = "UIStyleAttribute";

        [XmlIgnore]
        public AlfaReference Style { get; set; }

        public string Value { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        public UIStyleAttributeValueType Type { get; set; }
        public UIStyleAttributeValue StyleAttributeValue { get; set; } = new UIStyleAttributeValue();

        /// <summary>
        /// Defaults to -1 for an attribute that has not been read or assigned.
        /// </summary>
        public int Order { get; set; } = -1;

        public override string XmlElementTag => XMLTAG;

        #region CONSTRUCTORS

        public UIStyleAttribute()
        {
        }

        #endregion CONSTRUCTORS

        public override string ToString()
        {
            // Falls back to the enum name of Type when Name is null, empty or whitespace; for
            // example, an unnamed attribute of type String shows as "String".
            return string.IsNullOrWhiteSpace(Name) ? Type.ToString() : Name;
        }

        public string GetValue()
        {
            // Prefers the nested value. If StyleAttributeValue is null, or its Value is null, the
            // attribute's own Value is returned. An empty but non-null nested Value still wins.
            return StyleAttributeValue?.Value ?? Value;
        }

        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            XmlSerializableUtils.WriteString(xmlWriter, "Name", Name, false);
            XmlSerializableUtils.WriteString(xmlWriter, "Caption", Caption, false);
            XmlSerializableUtils.WriteString(xmlWriter, "Description", Description, false);
            XmlSerializableUtils.WriteString(xmlWriter, "Type", Type.GetEnumName(), false);
            XmlSerializableUtils.WriteString(xmlWriter, "Value", Value, false);
            XmlSerializableUtils.WriteInt(xmlWriter, "Order", Order);
            StyleAttributeValue.WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        public override void ReadXml(XmlReader reader)
        {
            reader.MoveToElement();
            Name = XmlSerializableUtils.GetString(reader, "Name");
            Caption = XmlSerializableUtils.GetString(reader, "Caption");
            Description = XmlSerializableUtils.GetString(reader, "Description");
            Value = XmlSerializableUtils.GetString(reader, "Value");
            // String is passed as the fallback type for an element without a usable Type.
            Type = XmlSerializableUtils.GetEnum(reader, "Type", UIStyleAttributeValueType.String);
            Order = XmlSerializableUtils.GetInt(reader, "Order");
            // An empty element has no children, so returning here keeps the loop below from
            // reading on into the parent's nodes.
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == UIStyleAttributeValue.XMLTAG)
                        {
                            // An existing nested value is refilled in place; a new one is created
                            // only when the property has been set to null.
                            if (StyleAttributeValue != null) StyleAttributeValue.ReadXml(reader);
                            else
                            {
                                UIStyleAttributeValue uIStyleAttributeValue = new UIStyleAttributeValue();
                                uIStyleAttributeValue.ReadXml(reader);
                                StyleAttributeValue = uIStyleAttributeValue;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only this element's own end tag stops the scan. Other end tags are
                        // skipped.
                        if (reader.Name == XMLTAG) return;
                        break;
                }
            }
        }
    }
}
