/*
 * Parses an XML tag-description response from a file into Tag objects marked
 * AWS_EC2_CLASSIC_LOADBALANCER, each keyed by the name of the load balancer it belongs to.
 * Unmarshall opens the file, and AddLoadBalancersTags walks the document. Every member it meets
 * goes to AddLoadBalancerTags, which reads that member up to its own end element. There it records
 * the LoadBalancerName and turns each member or Tag element into a Tag. Tags pile up in one
 * response field that is never reset.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Response.ELB;
using System;
using System.IO;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.ELB
{
    public class DescribeTagsForClassicElbUnmarshaller : IUnmarshaller<DescribeTagsResponse, string>
    {
        private DescribeTagsResponse _describeTagsResponse = new DescribeTagsResponse();

        public DescribeTagsResponse Unmarshall(string filePath)
        {
            using (var stringReader = new StreamReader(filePath))
            using (var reader = System.Xml.XmlReader.Create(stringReader))
            {
                AddLoadBalancersTags(reader);
            }

            return _describeTagsResponse;
        }

        private void AddLoadBalancersTags(System.Xml.XmlReader reader)
        {
            if (reader.IsEmptyElement) return;

            var depth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        // Only outer members reach this call, since AddLoadBalancerTags consumes
                        // the whole member, nested tag members included, before control comes
                        // back.
                        if (string.Equals(reader.Name, "member", StringComparison.OrdinalIgnoreCase))
                        {
                            AddLoadBalancerTags(reader);
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        break;
                }
            }
            return;
        }

        private void AddLoadBalancerTags(System.Xml.XmlReader reader)
        {
            if (reader.IsEmptyElement) return;

            var depth = reader.Depth;
            // Keeps the last LoadBalancerName read in this member. Tags copy its current value
            // when built, so any tag listed before LoadBalancerName gets string.Empty.
            var name = string.Empty;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (string.Equals(reader.Name, "LoadBalancerName", StringComparison.OrdinalIgnoreCase))
                        {
                            // Moves onto the element's text child so Value yields the name, which
                            // is trimmed before use.
                            reader.Read();
                            name = reader.Value.Trim();
                        }
                        else if (string.Equals(reader.Name, "member", StringComparison.OrdinalIgnoreCase) || string.Equals(reader.Name, "Tag", StringComparison.OrdinalIgnoreCase))
                        {
                            // Any element named member or Tag, case ignored, becomes one tag keyed
                            // by the name held at this point.
                            var tag = new Tag(name, "AWS_EC2_CLASSIC_LOADBALANCER");
                            tag.ReadXml(reader);
                            _describeTagsResponse.Tags.Add(tag);
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        break;
                }
            }
            return;
        }
    }
}
