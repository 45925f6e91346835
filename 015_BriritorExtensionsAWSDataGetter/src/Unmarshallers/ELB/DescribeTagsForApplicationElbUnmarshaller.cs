/*
 * Parses an XML tag-description response from a file into Tag objects marked
 * AWS_EC2_APPLICATION_LOADBALANCER, each keyed by the ARN of the load balancer it belongs to.
 * Unmarshall opens the file, and AddLoadBalancersTags walks the document. Each member element it
 * meets is handed to AddLoadBalancerTags, which reads that member through to its own end element.
 * Along the way it remembers the ResourceArn and turns each member or Tag element inside into a
 * Tag. All tags collect in one response field that is never cleared.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Response.ELB;
using System;
using System.IO;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.ELB
{
    public class DescribeTagsForApplicationElbUnmarshaller : IUnmarshaller<DescribeTagsResponse, string>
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
                        // Only members met at this level reach here, because AddLoadBalancerTags
                        // reads through the whole member, including its nested tag members, before
                        // returning.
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
            // Holds the last ResourceArn seen in this member. Each tag takes the value it has at
            // that moment, so a tag that comes before ResourceArn inside the member gets
            // string.Empty.
            var arn = string.Empty;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (string.Equals(reader.Name, "ResourceArn", StringComparison.OrdinalIgnoreCase))
                        {
                            // Steps onto the element's text child so Value returns the ARN text,
                            // which is then trimmed of surrounding whitespace.
                            reader.Read();
                            arn = reader.Value.Trim();
                        }
                        else if (string.Equals(reader.Name, "member", StringComparison.OrdinalIgnoreCase) || string.Equals(reader.Name, "Tag", StringComparison.OrdinalIgnoreCase))
                        {
                            // Each element named member or Tag, in any casing, becomes one tag
                            // built with the ARN held at this point.
                            var tag = new Tag(arn, "AWS_EC2_APPLICATION_LOADBALANCER");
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
