/*
 * Holds one BPMNEdge: the id of the model element it draws, its source and target elements,
 * waypoints, labels and message visibility. ReadXml starts on the edge's start tag and copies
 * attributes. It then takes only direct children, sending each waypoint to DC_Point.ReadXml and
 * each BPMNLabel to BPMN_Label.ReadXml, appended in document order. It returns on the edge's own
 * end tag.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ITPlanSolution.BPMN
{
    public class BPMN_Edge : BPMN_DiagramElement
    {
        public const String XMLTAG = "BPMNEdge";

        public String bpmnElement { get; set; } = "";
        public String sourceElement { get; set; } = "";
        public String targetElement { get; set; } = "";

        /// <summary>
        /// Waypoints in document order. The list is empty when the edge has none.
        /// </summary>
        public List<DC_Point> points { get; set; } = new List<DC_Point>();
        public List<BPMN_Label> labels { get; set; } = new List<BPMN_Label>();

        public MessageVisibleKind messageVisibleKind { get; set; }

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
                    case "bpmnElement":
                        this.bpmnElement = reader.Value;
                        break;
                    case "sourceElement":
                        this.sourceElement = reader.Value;
                        break;
                    case "targetElement":
                        this.targetElement = reader.Value;
                        break;
                    case "messageVisibleKind":
                        MessageVisibleKind mvk;
                        // This Enum.TryParse overload is case-sensitive and also accepts numeric
                        // text. An unknown name leaves messageVisibleKind at its default value.
                        if (Enum.TryParse(reader.Value, out mvk))
                        {
                            this.messageVisibleKind = mvk;
                        }
                        break;
                    default:
                        break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // This is the depth of the edge's start tag. Direct children are one deeper, and the
            // edge's end tag sits at this same depth.
            int depth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Only direct children are read. A waypoint nested inside some other child
                        // element, for example, is skipped, though its end tag still passes
                        // through the EndElement case harmlessly.
                        if (reader.Depth != depth + 1)
                        {
                            break;
                        }
                        // The literal is the same as DC_Point.XMLTAG.
                        if (reader.LocalName == "waypoint")
                        {
                            DC_Point point = new DC_Point();
                            point.ReadXml(reader);
                            this.points.Add(point);
                        }
                        else if (reader.LocalName == BPMN_Label.XMLTAG)
                        {
                            BPMN_Label label = new BPMN_Label();
                            label.ReadXml(reader);
                            this.labels.Add(label);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                        {
                            return;
                        }
                        break;
                }
            }
        }

    }

    
}
