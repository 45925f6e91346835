/*
 * Holds a BPMNPlane: the id of the model element it depicts and the shapes and edges drawn on it,
 * kept in one list in document order. ReadXml copies attributes, then hands each BPMNShape to
 * BPMN_Shape.ReadXml and each BPMNEdge to BPMN_Edge.ReadXml. Any other non-empty child is skipped
 * by reading to its matching end tag. Because every child is consumed whole, the first end tag the
 * loop meets is the plane's own.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ITPlanSolution.BPMN
{
    public class BPMN_Plane:BPMN_DiagramElement
    {
        public const String XMLTAG = "BPMNPlane";

        public String bpmnElement { get; set; } = "";
        /// <summary>
        /// Shapes and edges are mixed in this list, so callers must check each element's type to
        /// tell them apart.
        /// </summary>
        public List<BPMN_DiagramElement> elements { get; set; } = new List<BPMN_DiagramElement>();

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
                    default:
                        break;
                }
            }
            reader.MoveToElement();
            // A self-closing plane returns with an empty element list.
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.LocalName == BPMN_Shape.XMLTAG)
                        {
                            BPMN_Shape shape = new BPMN_Shape();
                            shape.ReadXml(reader);
                            this.elements.Add(shape);
                        }
                        else if (reader.LocalName == BPMN_Edge.XMLTAG)
                        {
                            BPMN_Edge edge = new BPMN_Edge();
                            edge.ReadXml(reader);
                            this.elements.Add(edge);
                        }
                        else if (!reader.IsEmptyElement)
                        {
                            // This is the depth of the skipped child's start tag. The inner loop
                            // stops on the end tag at that same depth, so nested content such as
                            // <extensionElements><x></x></extensionElements> is passed over whole.
                            int depth = reader.Depth;
                            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)) { }
                        }
                        break;
                    // Ignored children are consumed up to their own end tag, so this is the plane's end tag.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

    }
}
