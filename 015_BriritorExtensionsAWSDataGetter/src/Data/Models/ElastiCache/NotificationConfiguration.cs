/*
 * Reads a notification configuration's topic ARN and topic status from an XmlReader, copying each
 * as trimmed text and returning once the configuration's own end tag comes up.
 */
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache
{
    public class NotificationConfiguration
    {
        public void ReadXml(XmlReader reader)
        {
            // The children's end tags are one level deeper than this start tag, so they never stop
            // the loop.
            int outerDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ReadElement(reader);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == outerDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        private void ReadElement(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;


            switch(reader.Name)
            {
                case "TopicArn":
                    // Steps onto the text node inside TopicArn; the next Read in ReadXml then hits
                    // TopicArn's end tag, which is deeper than outerDepth.
                    reader.Read();
                    TopicArn = reader.Value.Trim();
                    break;
                case "TopicStatus":
                    reader.Read();
                    TopicStatus = reader.Value.Trim();
                    break;
                default:
                    return;
            }
        }

        public string TopicArn { get; set; }
        public string TopicStatus { get; set; }
    }
}
