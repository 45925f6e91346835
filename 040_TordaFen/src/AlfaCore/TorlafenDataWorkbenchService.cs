/*
 * Defines two query-property types for the data workbench. One adds a generic attribute name to an
 * inherited query property. The other describes a sub-select column and saves itself as one XML
 * element, whose attributes ReadXml reads back.
 */
using System.Xml;
using QuanoLix;
using System;

namespace AlfaCore
{
    public class AlfaDataWorkbencConfigProperty : AlfaQueryProperty
    {
        /// <summary>
        /// Empty unless set by the two-argument constructor or later.
        /// </summary>
        public string GenericAttributeName { get; set; } = "";

        public const string QueryPropertyGenericAttribute = "GenericAttribute";
        public const string GenericAttributeClassAliasPrefix = "TmpGA";

        public AlfaDataWorkbencConfigProperty() { }

        public AlfaDataWorkbencConfigProperty(AlfaQueryProperty aShowProp) : base(aShowProp) { }

        public AlfaDataWorkbencConfigProperty(AlfaQueryProperty aShowProp, string aGenericAttributeName) : base(aShowProp)
        {
            GenericAttributeName = aGenericAttributeName;
        }

    }//class


    public class AlfaSubSelectQueryProperty
    {
        public static string TagName = "SubSelectQueryProperty";
        public string QueryText { get; set; } = "";
        public AlfaValueType ColType { get; set; }
        public bool IsVisible { get; set; }
        public bool IsHierarchicalSubLevelsCol { get; set; }

        public AlfaSubSelectQueryProperty() { }

        /// <summary>
        /// Copies all four settings, so the copy can be changed without touching aProp.
        /// </summary>
        public AlfaSubSelectQueryProperty(AlfaSubSelectQueryProperty aProp)
        {
            ColType = aProp.ColType;
            QueryText = aProp.QueryText;
            IsVisible = aProp.IsVisible;
            IsHierarchicalSubLevelsCol = aProp.IsHierarchicalSubLevelsCol;
        }

        public void ReadXml(XmlReader reader)
        {           
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                  case "QueryText": QueryText = reader.Value; break;
                  case "ColType":
                    AlfaValueType aValueType;
                    // An unknown ColType name skips to the next attribute and leaves ColType as it
                    // was.
                    if (!Enum.TryParse(reader.Value, out aValueType)) continue;
                    ColType = aValueType;
                    break;
                  case "IsVisible": IsVisible = XmlSerializableUtils.GetBoolValue(reader, "IsVisible"); break;
                  case "IsHierarchicalSubLevelsCol": IsHierarchicalSubLevelsCol = XmlSerializableUtils.GetBoolValue(reader, "IsHierarchicalSubLevelsCol"); break;
                }
            }
            reader.MoveToElement();
            // For a non-empty element, the content is skipped up to the first end element, where
            // the reader is left. For an element without children, that is its own closing tag.
            if (reader.IsEmptyElement) return;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement) break;
            }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(TagName);
            writer.WriteAttributeString("QueryText", QueryText);
            // Booleans are written through XmlConvert and ColType by its enum name, which
            // ReadXml's Enum.TryParse accepts.
            writer.WriteAttributeString("IsVisible", XmlConvert.ToString(IsVisible));
            writer.WriteAttributeString("ColType", ColType.ToString());
            writer.WriteAttributeString("IsHierarchicalSubLevelsCol", XmlConvert.ToString(IsHierarchicalSubLevelsCol));
            writer.WriteEndElement();
        }
    }
}//namespace
