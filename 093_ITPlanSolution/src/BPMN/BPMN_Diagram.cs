/*
 * Holds one BPMNDiagram element: its attributes, any label styles and its plane. ReadXml starts on
 * the diagram's start tag and copies attributes. It then reads forward, handing each BPMNPlane and
 * BPMNLabelStyle element to that type's ReadXml, which consumes the child and returns. It stops on
 * the diagram's own end tag, leaving the reader there for the caller's loop.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Xml;


namespace ITPlanSolution.BPMN
{
    public class BPMN_Diagram
    {
        public const String XMLTAG = "BPMNDiagram"; 
        
        public String name { get; set; } = "";
        public String id { get; set; } = "";
        public String documentation { get; set; } = "";
        public double resolution { get; set; }

        public List<BPMN_LabelStyle> labelStyles { get; set; } = new List<BPMN_LabelStyle>();
        /// <summary>
        /// Null when there is no BPMNPlane child. With several, the last one read replaces the
        /// earlier ones.
        /// </summary>
        public BPMN_Plane plane { get; set; }

        public void ReadXml(XmlReader reader)
        {
            //attributes
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                // Moving to an attribute takes the reader off the element, so MoveToElement below
                // is needed before IsEmptyElement and Depth describe the element again.
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "name":
                        this.name = reader.Value;
                        break;
                    case "id":
                        this.id = reader.Value;
                        break;
                    case "documentation":
                        this.documentation = reader.Value;
                        break;
                    case "resolution":
                        // A resolution XmlConvert cannot parse, such as "abc", is ignored and
                        // resolution keeps 0.
                        try
                        {
                            this.resolution = XmlConvert.ToDouble(reader.Value);
                        }
                        catch
                        { }
                        break;
                    default:
                        break;
                }
            }
            reader.MoveToElement();
            // A self-closing <BPMNDiagram/> has no end tag, so returning here keeps the loop from
            // reading into the next sibling.
            if (reader.IsEmptyElement)
                return;
            // This is the depth of the diagram's start tag. Its end tag sits at the same depth,
            // which is how the loop recognises it.
            int depth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Children are matched by local name at any depth, not only as direct
                        // children.
                        if (reader.LocalName == BPMN_Plane.XMLTAG)
                        {
                            this.plane = new BPMN_Plane();
                            this.plane.ReadXml(reader);
                        }
                        else if (reader.LocalName == BPMN_LabelStyle.XMLTAG)
                        {
                            BPMN_LabelStyle ls = new BPMN_LabelStyle();
                            ls.ReadXml(reader);
                            this.labelStyles.Add(ls);
                        }
                        break;
                    // Only the diagram's own end tag ends the read; end tags of unhandled children
                    // are passed over.
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        break;
                }
            }
        }


 

    }

}
