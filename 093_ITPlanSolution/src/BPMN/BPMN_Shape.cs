/*
 * Holds one BPMNShape: the model element it draws, its bounds, labels and display flags. ReadXml
 * copies attributes first, converting the flags with XmlConvert and the band kind with
 * Enum.TryParse. It then hands a Bounds child to DC_Bounds.ReadXml and each BPMNLabel to
 * BPMN_Label.ReadXml. It returns on the shape's own end tag, which leaves the reader where
 * BPMN_Plane's loop expects it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ITPlanSolution.BPMN
{
    public class BPMN_Shape:BPMN_DiagramElement
    {
        public const String XMLTAG = "BPMNShape";

        public String bpmnElement { get; set; } = "";
        /// <summary>
        /// Null until a Bounds child is read. The last Bounds read wins.
        /// </summary>
        public DC_Bounds bounds { get; set; }

        public List<BPMN_Label> labels { get; set; } = new List<BPMN_Label>();
        /// <summary>
        /// Each flag stays false when its attribute is absent.
        /// </summary>
        public bool isHorizontal { get; set; }
        public bool isExpanded { get; set; }
        public bool isMarkerVisible { get; set; }
        public bool isMessageVisible { get; set; }
        public ParticipantBandKind participantBandKind { get; set; }
        /// <summary>
        /// Unlike the other strings, this has no initializer, so it stays null when the attribute
        /// is absent.
        /// </summary>
        public string choreographyActivityShape { get; set; }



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
                    case "isHorizontal":
                        // XmlConvert.ToBoolean accepts true, false, 1 or 0, with surrounding
                        // whitespace allowed. Other text such as "yes" throws a FormatException
                        // that is not caught here, so it ends the whole diagram read.
                        this.isHorizontal = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "isExpanded":
                        this.isExpanded = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "isMarkerVisible":
                        this.isMarkerVisible = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "isMessageVisible":
                        this.isMessageVisible = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "participantBandKind":
                        ParticipantBandKind eVal;
                        // An unrecognised band kind keeps the default enum value instead of
                        // failing.
                        if (Enum.TryParse<ParticipantBandKind>(reader.Value, out eVal))
                            this.participantBandKind = eVal;
                        break;
                    case "choreographyActivityShape":
                        // Kept as the raw attribute text, with no conversion.
                        this.choreographyActivityShape = reader.Value;
                        break;
                    default:
                        break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // This is the depth of the shape's start tag. Only the end tag at this depth ends the
            // read.
            int depth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // A Bounds inside a BPMNLabel is read by BPMN_Label.ReadXml, because that
                        // call consumes the label's subtree before this loop continues. Only a
                        // Bounds outside labels sets this shape's bounds.
                        if (reader.LocalName == DC_Bounds.XMLTAG)
                        {
                            DC_Bounds bounds = new DC_Bounds();
                            bounds.ReadXml(reader);
                            this.bounds = bounds;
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
                            return;
                        break;
                }
            }
        }

    }

}
