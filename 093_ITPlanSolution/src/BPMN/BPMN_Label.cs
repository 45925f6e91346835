/*
 * Holds one BPMNLabel: its id, the optional bounds where it is drawn and an optional inline label
 * style. ReadXml reads only the id attribute, then hands Bounds and BPMNLabelStyle children to
 * those types' ReadXml. It returns on the label's own end tag.
 */
using System;
using System.Xml;

namespace ITPlanSolution.BPMN
{
    public class BPMN_Label : BPMN_DiagramElement
    {
        public const String XMLTAG = "BPMNLabel";

        /// <summary>
        /// Null without a Bounds child. A later Bounds replaces an earlier one.
        /// </summary>
        public DC_Bounds bounds { get; set; }

        /// <summary>
        /// Null without a BPMNLabelStyle child. A later one replaces an earlier one.
        /// </summary>
        public BPMN_LabelStyle labelStyle { get; set; }

        public void ReadXml(XmlReader reader)
        {
            //attributes
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                // Every attribute other than id is ignored.
                if (reader.Name == "id")
                {
                    this.id = reader.Value;
                }
            }
            reader.MoveToElement();
            // A self-closing label has no end tag, so it returns before the loop.
            if (reader.IsEmptyElement)
                return;
            int depth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.LocalName == DC_Bounds.XMLTAG)
                        {
                            DC_Bounds bounds = new DC_Bounds();
                            bounds.ReadXml(reader);
                            this.bounds = bounds;
                        }
                        else if (reader.LocalName == BPMN_LabelStyle.XMLTAG)
                        {
                            BPMN_LabelStyle ls = new BPMN_LabelStyle();
                            ls.ReadXml(reader);
                            this.labelStyle = ls;
                        }
                        break;
                    // Only the label's own end tag ends the read; end tags of unknown
                    // children are passed over.
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        break;
                }
            }
        }

    }

}
