/*
 * Holds one BPMNLabelStyle: its id and an optional font. ReadXml copies the id, hands a Font child
 * to DC_Font.ReadXml and returns on the style's own end tag.
 */
using System;
using System.Xml;

namespace ITPlanSolution.BPMN
{
    public class BPMN_LabelStyle
    {
        public const String XMLTAG = "BPMNLabelStyle";

        public String id { get; set; } = "";

        /// <summary>
        /// Null when the style has no Font child.
        /// </summary>
        public DC_Font font { get; set; }

        public void ReadXml(XmlReader reader)
        {
            //attributes
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "id":
                        this.id = reader.Value;
                        break;
                    default:
                        break;
                }
            }
            reader.MoveToElement();
            // A self-closing style has no end tag to wait for, so it returns here.
            if (reader.IsEmptyElement)
                return;
            int depth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Matched by local name at any depth. With several Font elements, the last
                        // one wins.
                        if (reader.LocalName == DC_Font.XMLTAG)
                        {
                            DC_Font font = new DC_Font();
                            font.ReadXml(reader);
                            this.font = font;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        break;
                }
            }
        }
    }

}
