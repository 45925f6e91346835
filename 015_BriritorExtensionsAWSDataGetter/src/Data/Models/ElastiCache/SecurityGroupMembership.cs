/*
 * Reads a cache cluster's security group membership from an XmlReader. The loop stops at the
 * membership's own end tag, and only the SecurityGroupId and Status children are kept, as trimmed
 * text.
 */
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache
{
    /// <summary>
    /// CALVINO security group membership of a cache cluster, filled by ReadXml.
    /// </summary>
    public class SecurityGroupMembership
    {
        /// <summary>
        /// Call with the reader on the membership start tag. With that tag at depth 3, its children
        /// sit at 4 and their text at 5, so only the end tag at depth 3 returns.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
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


            switch (reader.Name)
            {
                case "SecurityGroupId":
                    // Moves onto the text node so Value holds the id; unmatched children return
                    // without reading, and the outer loop walks into them.
                    reader.Read();
                    SecurityGroupId = reader.Value.Trim();
                    break;
                case "Status":
                    reader.Read();
                    Status = reader.Value.Trim();
                    break;
                default:
                    return;
            }
        }

        public string SecurityGroupId { get; set; }
        public string Status { get; set; }
    }
}
