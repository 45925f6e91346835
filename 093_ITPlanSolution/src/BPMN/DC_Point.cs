using System;
using System.Xml;

namespace ITPlanSolution.BPMN
{
    public class DC_Point
    {
        /// <summary>
        /// The same literal that BPMN_Edge matches for its waypoint children.
        /// </summary>
        public const String XMLTAG = "waypoint";
        public double x { get; set; }
        public double y { get; set; }

        public void ReadXml(XmlReader reader)
        {
            //attributes
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "x":
                        this.x = XmlConvert.ToDouble(reader.Value);
                        break;
                    case "y":
                        this.y = XmlConvert.ToDouble(reader.Value);
                        break;
                    default:
                        break;
                }
            }
            reader.MoveToElement();
            // A self-closing waypoint returns here. Otherwise reading runs to the first end tag.
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

    }
}
