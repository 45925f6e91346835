/*
 * Holds the font settings of a style and turns them into CSS declarations for the pages and into
 * the attributes of one xml element for the project file. GetCssContents joins six rules built by
 * GPStyleRulesInlineNames.GetRuleString. WriteXml and ReadXml use the same attribute names.
 * ReadXml keeps the current value of any attribute that is missing or cannot be parsed, so the
 * defaults survive partial xml.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The font of a guide pages style. It is stored as the xml element "gpfont" and written as
    /// the CSS font rules.
    /// </summary>
    public class GPFont
    {
        /// <summary>
        /// WriteXml writes this element name, but ReadXml does not check it, so the caller must
        /// place the reader on this element first.
        /// </summary>
        private const string XmlTag = "gpfont";

        /// <summary>
        /// These defaults apply to a new font and stay for any attribute ReadXml cannot read.
        /// Family has no property, so only ReadXml changes it.
        /// </summary>
        private string family = "Arial";
        private int size = 12;
        private GPFontSizeUnit sizeUnit = GPFontSizeUnit.Px;
        private bool bBold;
        private bool bItalic;
        private bool bUnderline;
        private Color color = Color.Black;

        public int Size { get { return size; } set { size = value; } }
        public GPFontSizeUnit SizeUnit { get { return sizeUnit; } set { sizeUnit = value; } }
        public bool Bold { get { return bBold; } set { bBold = value; } }
        public bool Italic { get { return bItalic; } set { bItalic = value; } }
        public bool Underline { get { return bUnderline; } set { bUnderline = value; } }
        public Color Color { get { return color; } set { color = value; } }

        /// <summary>
        /// The rules always come out in this order: family, size, weight, style, decoration, color.
        /// </summary>
        public string GetCssContents()
        {
            string sReturn = "";
            sReturn += GPStyleRulesInlineNames.GetRuleString("font-family", family);
            // Any unit other than Pt is written as px. For example, size 12 with Pt gives "12pt",
            // and with Px it gives "12px".
            sReturn += GPStyleRulesInlineNames.GetRuleString("font-size",
                size.ToString(CultureInfo.InvariantCulture) + (sizeUnit == GPFontSizeUnit.Pt ? "pt" : "px"));
            sReturn += GPStyleRulesInlineNames.GetRuleString("font-weight", bBold ? "bold" : "normal");
            sReturn += GPStyleRulesInlineNames.GetRuleString("font-style", bItalic ? "italic" : "normal");
            sReturn += GPStyleRulesInlineNames.GetRuleString("text-decoration", bUnderline ? "underline" : "none");
            sReturn += GPStyleRulesInlineNames.GetRuleString("color", GPStyle.ColorToXml(color));
            return sReturn;
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlTag);
            xmlWriter.WriteAttributeString("Family", family);
            // The invariant culture keeps the digits free of local formatting, so ReadXml, which
            // parses with the same culture, reads them back.
            xmlWriter.WriteAttributeString("Size", size.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("SizeUnit", sizeUnit.ToString());
            // bool.ToString gives "True" or "False", which Boolean.TryParse accepts when reading.
            xmlWriter.WriteAttributeString("Bold", bBold.ToString());
            xmlWriter.WriteAttributeString("Italic", bItalic.ToString());
            xmlWriter.WriteAttributeString("Underline", bUnderline.ToString());
            xmlWriter.WriteAttributeString("Color", GPStyle.ColorToXml(color));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads the attributes of the "gpfont" element the reader stands on and leaves the reader
        /// on its end tag (an empty element has none).
        /// </summary>
        public void ReadXml(XmlTextReader xmlReader)
        {
            string attrValue = GPDesignerNode.GetXmlAttributeString(xmlReader, "Family");
            if (attrValue != "")
                family = attrValue;
            attrValue = GPDesignerNode.GetXmlAttributeString(xmlReader, "Size");
            int aSize;
            // NumberStyles.Number accepts group separators, so "1,200" reads as 1200. A value with
            // a nonzero fraction such as "12.5" fails, and the size stays as it was.
            if (attrValue != "" && Int32.TryParse(attrValue, NumberStyles.Number, CultureInfo.InvariantCulture, out aSize))
                size = aSize;
            GPFontSizeUnit aUnit;
            // The match ignores case, so "pt" and "Pt" both work. An empty or unknown value keeps
            // the current unit.
            if (Enum.TryParse(GPDesignerNode.GetXmlAttributeString(xmlReader, "SizeUnit"), true, out aUnit))
                sizeUnit = aUnit;
            bool aFlag;
            if (Boolean.TryParse(GPDesignerNode.GetXmlAttributeString(xmlReader, "Bold"), out aFlag))
                bBold = aFlag;
            if (Boolean.TryParse(GPDesignerNode.GetXmlAttributeString(xmlReader, "Italic"), out aFlag))
                bItalic = aFlag;
            if (Boolean.TryParse(GPDesignerNode.GetXmlAttributeString(xmlReader, "Underline"), out aFlag))
                bUnderline = aFlag;
            attrValue = GPDesignerNode.GetXmlAttributeString(xmlReader, "Color");
            if (attrValue != "")
                color = GPStyle.ColorFromXml(attrValue);

            // Reads up to the end tag at this element's own depth, passing over any nested
            // elements, so the caller's next Read moves past the font.
            if (!xmlReader.IsEmptyElement)
            {
                int depth = xmlReader.Depth;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Depth == depth)
                        break;
                }
            }
        }
    }
}
