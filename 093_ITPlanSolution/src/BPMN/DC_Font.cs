using System;
using System.Xml;

namespace ITPlanSolution.BPMN
{
    public class DC_Font
    {
        public const String XMLTAG = "Font";

        public String name { get; set; } = "";
        /// <summary>
        /// Used when size is absent, so &lt;Font name="Arial"/&gt; gives size 8.
        /// </summary>
        public double size { get; set; } = 8;
        public bool isBold { get; set; }
        public bool isItalic { get; set; }
        public bool isUnderline { get; set; }
        public bool isStrikeThrough { get; set; }

        public void ReadXml(XmlReader reader)
        {
            //attributes
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "name":
                        this.name = reader.Value;
                        break;
                    case "size":
                        this.size = XmlConvert.ToDouble(reader.Value);
                        break;
                    case "isBold":
                        this.isBold = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "isItalic":
                        this.isItalic = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "isUnderline":
                        this.isUnderline = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "isStrikeThrough":
                        this.isStrikeThrough = XmlConvert.ToBoolean(reader.Value);
                        break;
                    default:
                        break;
                }
            }
            reader.MoveToElement();
            // A self-closing Font returns here with only its attributes read.
            if (reader.IsEmptyElement)
                return;

            // Any content of a non-empty Font is passed over, up to the first end tag read.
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
