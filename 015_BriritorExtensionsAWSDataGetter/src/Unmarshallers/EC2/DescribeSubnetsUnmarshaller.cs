/*
 * Reads an EC2 subnet response from an XML file with a forward-only XmlReader. AddSecurityGroups
 * scans for "subnetSet" and "nextToken", and AddSubnets scans that set's "item" children. Each
 * item becomes an Ec2Subnet filled by its own ReadXml and given the constructor's region. Name
 * matching ignores case, and everything lands in one response field that Unmarshall returns once
 * the file is closed.
 */
using System;
using System.IO;
using System.Xml;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using Briritor.Extensions.AWSDataGetter.Data.Response.EC2;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class DescribeSubnetsUnmarshaller : IUnmarshaller<DescribeSubnetsResponse, string>
    {
        public DescribeSubnetsUnmarshaller(string region)
        {
            _region = region;
        }
        public DescribeSubnetsResponse Unmarshall(string filePath)
        {
            using (var stringReader = new StreamReader(filePath))
            using (var reader = XmlReader.Create(stringReader))
                AddSecurityGroups(reader);
            return _response;

        }

        private void AddSecurityGroups(System.Xml.XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;

            // Starting at Depth 0 on an unread reader, the scan ends at the root's closing tag,
            // which is also at depth 0.
            int originalDepth = reader.Depth;

            // Keep reading child nodes until we run out, or hit an end element that's at the same level as node.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "subnetSet", StringComparison.OrdinalIgnoreCase))
                        {
                            AddSubnets(reader);
                        }
                        else if (string.Equals(reader.Name, "nextToken", StringComparison.OrdinalIgnoreCase))
                        {
                            // Reading the content also moves past the token's end tag, so the next
                            // Read starts after it.
                            _response.NextToken = reader.ReadElementContentAsString();
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == originalDepth)
                            return;
                        break;
                }
            }
        }

        private void AddSubnets(System.Xml.XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;

            // This is the depth of the "subnetSet" start tag; its matching end tag returns control
            // to the outer scan, which keeps looking for "nextToken".
            int originalDepth = reader.Depth;

            // Keep reading child nodes until we run out, or hit an end element that's at the same level as node.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "item", StringComparison.OrdinalIgnoreCase))
                        {
                            var sg = new Ec2Subnet(_region);
                            sg.ReadXml(reader);
                            _response.Subnets.Add(sg);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == originalDepth)
                            return;
                        break;
                }
            }
        }

        private string _region;
        /// <summary>
        /// The response is shared across calls on one instance, so a second Unmarshall adds its
        /// subnets to those already held.
        /// </summary>
        private readonly DescribeSubnetsResponse _response = new DescribeSubnetsResponse();
    }
}
