using System;
using System.Globalization;
using System.Xml;

namespace QuanoLix.Widgets
{
    /// <summary>
    /// One value of a widget (adaptive card) template variable: where the value comes from
    /// (static value, class property, query), how it is mapped (text, colour, icon ...) and where
    /// the variable stands in the card markup. AlfaWidgetItem extends it with the class and its
    /// own mapped properties.
    /// </summary>
    public partial class AlfaWidgetItemMappedProperty : IAlfaXmlSerializable
    {
        public const string XMLTAG = "AlfaWidgetItemMappedProperty";

        String IAlfaXmlSerializable.XmlElementTag
        {
            get { return XMLTAG; }
        }

        /// <summary>The name of the template variable.</summary>
        public String Name { get; set; } = string.Empty;

        public AlfaWidgetItemType Type { get; set; } = AlfaWidgetItemType.Common;

        public AlfaWidgetItemMappingType MappingType { get; set; } = AlfaWidgetItemMappingType.TextOrValue;

        /// <summary>The static value, or the query text for query items.</summary>
        public String Value { get; set; } = string.Empty;

        /// <summary>The class property the value is read from (ClassProperty items).</summary>
        public String PropertyName { get; set; } = string.Empty;

        public String UIGroup { get; set; } = string.Empty;

        public String UIItem { get; set; } = string.Empty;

        public String IconName { get; set; } = string.Empty;

        public AlfaIconType IconType { get; set; } = AlfaIconType.Small;

        /// <summary>
        /// Range of the container object of the variable in the card markup; set when the card
        /// variables are scanned, default when unknown.
        /// </summary>
        public Range ContainerObjectMarkupRange { get; set; }

        /// <summary>
        /// Reads the attributes written by WriteAttributeValues; an absent or unreadable attribute
        /// keeps the default.
        /// </summary>
        public void ReadAttributeValues(XmlReader xmlReader)
        {
            this.Name = xmlReader.GetString("Name") ?? string.Empty;
            this.Type = ReadEnum(xmlReader, "Type", AlfaWidgetItemType.Common);
            this.MappingType = ReadEnum(xmlReader, "MappingType", AlfaWidgetItemMappingType.TextOrValue);
            this.Value = xmlReader.GetString("Value") ?? string.Empty;
            this.PropertyName = xmlReader.GetString("PropertyName") ?? string.Empty;
            this.UIGroup = xmlReader.GetString("UIGroup") ?? string.Empty;
            this.UIItem = xmlReader.GetString("UIItem") ?? string.Empty;
            this.IconName = xmlReader.GetString("IconName") ?? string.Empty;
            this.IconType = ReadEnum(xmlReader, "IconType", AlfaIconType.Small);
            this.ContainerObjectMarkupRange = ReadRange(xmlReader.GetString("ContainerObjectMarkupRange"));
        }

        public void WriteAttributeValues(AlfaXmlWriter xmlWriter)
        {
            XmlSerializableUtils.WriteString(xmlWriter, "Name", this.Name);
            XmlSerializableUtils.WriteEnum(xmlWriter, "Type", this.Type);
            XmlSerializableUtils.WriteEnum(xmlWriter, "MappingType", this.MappingType);
            XmlSerializableUtils.WriteString(xmlWriter, "Value", this.Value, true);
            XmlSerializableUtils.WriteString(xmlWriter, "PropertyName", this.PropertyName, true);
            XmlSerializableUtils.WriteString(xmlWriter, "UIGroup", this.UIGroup, true);
            XmlSerializableUtils.WriteString(xmlWriter, "UIItem", this.UIItem, true);
            XmlSerializableUtils.WriteString(xmlWriter, "IconName", this.IconName, true);
            XmlSerializableUtils.WriteEnum(xmlWriter, "IconType", this.IconType);
            if (!this.ContainerObjectMarkupRange.Equals(default(Range)))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "ContainerObjectMarkupRange", WriteRange(this.ContainerObjectMarkupRange));
            }
        }

        void IAlfaXmlSerializable.ReadXml(XmlReader xmlReader)
        {
            this.ReadAttributeValues(xmlReader);
            // A mapped property has no children; an element written with an end tag is read up
            // to it, so the caller goes on after this element.
            if (!xmlReader.IsEmptyElement)
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == XMLTAG)
                        return;
                }
        }

        void IAlfaXmlSerializable.WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            this.WriteAttributeValues(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        private static T ReadEnum<T>(XmlReader xmlReader, string aName, T aDefault) where T : struct
        {
            string str = xmlReader.GetAttribute(aName);
            if (!string.IsNullOrEmpty(str) && Enum.TryParse(str, true, out T val))
                return val;
            return aDefault;
        }

        /// <summary>"start,end" with "^" before an index counted from the end.</summary>
        private static string WriteRange(Range aRange)
        {
            return WriteIndex(aRange.Start) + "," + WriteIndex(aRange.End);
        }

        private static string WriteIndex(Index anIndex)
        {
            return (anIndex.IsFromEnd ? "^" : "") + anIndex.Value.ToString(CultureInfo.InvariantCulture);
        }

        private static Range ReadRange(string aStr)
        {
            if (string.IsNullOrEmpty(aStr))
                return default(Range);
            string[] parts = aStr.Split(',');
            if (parts.Length != 2 || !TryReadIndex(parts[0], out Index start) || !TryReadIndex(parts[1], out Index end))
                return default(Range);
            return new Range(start, end);
        }

        private static bool TryReadIndex(string aStr, out Index anIndex)
        {
            anIndex = default(Index);
            string s = aStr.Trim();
            bool fromEnd = s.StartsWith("^", StringComparison.Ordinal);
            if (fromEnd)
                s = s.Substring(1);
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int val) || val < 0)
                return false;
            anIndex = new Index(val, fromEnd);
            return true;
        }
    }
}
