using System;
using System.Drawing;
using System.Globalization;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// One border (left, top, right or bottom) of a guide pages style. It is stored as an xml
    /// element named after the border ("borderLeft" ...) and written as the CSS rule of that edge.
    /// </summary>
    public class GPBorderSytle
    {
        private readonly string name;
        private int width = 1;
        private string style = "solid";
        private Color color = Color.Black;

        /// <param name="aName">borderLeft, borderTop, borderRight or borderBottom</param>
        public GPBorderSytle(string aName)
        {
            name = aName ?? "";
        }

        /// <summary>
        /// Width of the border in pixels.
        /// </summary>
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// The CSS property of the edge: "borderLeft" gives "border-left"; with bRtl set, left and
        /// right swap sides.
        /// </summary>
        private string GetCssRuleName(bool bRtl)
        {
            string edge = name.StartsWith("border", StringComparison.Ordinal) ? name.Substring("border".Length) : name;
            edge = edge.ToLowerInvariant();
            if (bRtl)
            {
                if (edge == "left")
                    edge = "right";
                else if (edge == "right")
                    edge = "left";
            }
            return edge.Length > 0 ? "border-" + edge : "border";
        }

        public string GetCssContents(bool bRtl)
        {
            string value = width.ToString(CultureInfo.InvariantCulture) + "px " + style + " " + GPStyle.ColorToXml(color);
            return GPStyleRulesInlineNames.GetRuleString(GetCssRuleName(bRtl), value);
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(name);
            xmlWriter.WriteAttributeString("Width", width.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("Style", style);
            xmlWriter.WriteAttributeString("Color", GPStyle.ColorToXml(color));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads the attributes of the element the reader stands on and leaves the reader on its
        /// end tag (an empty element has none).
        /// </summary>
        public void ReadXml(XmlTextReader xmlReader)
        {
            string attrValue = GPDesignerNode.GetXmlAttributeString(xmlReader, "Width");
            int aWidth;
            if (attrValue != "" && Int32.TryParse(attrValue, NumberStyles.Number, CultureInfo.InvariantCulture, out aWidth))
                width = aWidth;
            attrValue = GPDesignerNode.GetXmlAttributeString(xmlReader, "Style");
            if (attrValue != "")
                style = attrValue;
            attrValue = GPDesignerNode.GetXmlAttributeString(xmlReader, "Color");
            if (attrValue != "")
                color = GPStyle.ColorFromXml(attrValue);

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
