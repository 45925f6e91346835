/*
 * Models one cache node from a cluster's CacheNodes list and reads it from the CacheNode element
 * the reader is on. ReadXml walks to that element's end tag, passing each child start tag to
 * ReadElement. ReadElement stores the trimmed text of known leaves or hands Endpoint to its own
 * reader. Unknown and self-closing children leave properties untouched, and the reader finishes on
 * the CacheNode end tag so the calling list loop can move on.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache
{
    public class CacheNode
    {
        public string CacheNodeCreateTime { get; set; }

        public string CacheNodeId { get; set; }

        public string CacheNodeStatus { get; set; }

        public string CustomerAvailabilityZone { get; set; }

        [XmlElement("AWS_ELASTICACHE_CACHE_NODE_ENDPOINT")]
        public Endpoint Endpoint { get; set; }

        public string ParameterGroupStatus { get; set; }

        public string SourceCacheNodeId { get; set; }

        public void ReadXml(XmlReader reader)
        {
            // This is the depth of the CacheNode start tag. Endpoint and leaf end tags are deeper,
            // so only this node's end tag ends the loop.
            var entryDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ReadElement(reader);
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == entryDepth)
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
            {
                return;
            }

            switch (reader.Name)
            {
                // The timestamp is kept as raw trimmed text, with no date parsing.
                case "CacheNodeCreateTime":
                    reader.Read();
                    CacheNodeCreateTime = reader.Value.Trim();
                    break;

                case "CacheNodeId":
                    reader.Read();
                    CacheNodeId = reader.Value.Trim();
                    break;

                case "CacheNodeStatus":
                    reader.Read();
                    CacheNodeStatus = reader.Value.Trim();
                    break;

                case "CustomerAvailabilityZone":
                    reader.Read();
                    CustomerAvailabilityZone = reader.Value.Trim();
                    break;

                // A fresh Endpoint is built for each occurrence, so a second Endpoint child
                // replaces the first.
                case "Endpoint":
                    var endpoint = new Endpoint();
                    endpoint.ReadXml(reader);
                    Endpoint = endpoint;
                    break;

                case "ParameterGroupStatus":
                    reader.Read();
                    ParameterGroupStatus = reader.Value.Trim();
                    break;

                case "SourceCacheNodeId":
                    reader.Read();
                    SourceCacheNodeId = reader.Value.Trim();
                    break;
            }
        }
    }
}
