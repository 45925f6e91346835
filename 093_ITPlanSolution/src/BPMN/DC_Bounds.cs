using System;
using System.Xml;

namespace ITPlanSolution.BPMN
{
    public class DC_Bounds
    {
        public const String XMLTAG = "Bounds";

        public double x { get; set; }
        public double y { get; set; }
        public double width { get; set; }
        public double height { get; set; }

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
                    case "width":
                        this.width = XmlConvert.ToDouble(reader.Value);
                        break;
                    case "height":
                        this.height = XmlConvert.ToDouble(reader.Value);
                        break;
                    default:
                        break;
                }
            }

            // Moving back from the attributes is needed before IsEmptyElement refers to the
            // element again.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            // Content is passed over up to the first end tag met. That is the Bounds end tag when
            // the element holds only text.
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
