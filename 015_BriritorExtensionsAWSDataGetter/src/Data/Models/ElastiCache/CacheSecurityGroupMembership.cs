/*
 * Fills a cache security group membership from an XmlReader. ReadXml steps through the element's
 * nodes, and ReadElement copies the trimmed text of CacheSecurityGroupName and Status, matched
 * case-sensitively, until the membership's own end tag is reached.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache
{
    public class CacheSecurityGroupMembership
    {
        public void ReadXml(XmlReader reader)
        {
            // Holds the depth of the membership start tag; the children's end tags sit one level
            // deeper, so only the membership's own end tag returns.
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
            // An empty child has no text, so it is passed over and its property keeps its value.
            if (reader.IsEmptyElement)
                return;


            switch (reader.Name)
            {
                case "CacheSecurityGroupName":
                    // Moves from the start tag onto its text node; the outer loop's next Read then
                    // reaches this child's end tag.
                    reader.Read();
                    CacheSecurityGroupName = reader.Value.Trim();
                    break;
                case "Status":
                    reader.Read();
                    Status = reader.Value.Trim();
                    break;
                default:
                    return;
            }
        }

        public string CacheSecurityGroupName { get; set; }
        public string Status { get; set; }
    }
}
