/*
 * Reads an EC2 security group response from an XML file with a forward-only XmlReader.
 * AddSecurityGroups scans for "securityGroupInfo" and "nextToken" elements, and AddSecurityGroup
 * then scans that element's "item" children. Each item becomes an Ec2SecurityGroup filled by its
 * own ReadXml. Element names match case-insensitively, and results collect in one response field
 * that Unmarshall returns.
 */
using System;
using System.IO;
using System.Xml;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using Briritor.Extensions.AWSDataGetter.Data.Response.EC2;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class DescribeSecurityGroupsUnmarshaller : IUnmarshaller<DescribeSecurityGroupsResponse, string>
    {
        public DescribeSecurityGroupsUnmarshaller(string region)
        {
            _region = region;
        }

        public DescribeSecurityGroupsResponse Unmarshall(string filePath)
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

            // On a fresh reader nothing has been read, so Depth is 0, and the scan stops at the
            // root's end tag, which is also at depth 0.
            int originalDepth = reader.Depth;

            // Keep reading child nodes until we run out, or hit an end element that's at the same level as node.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "securityGroupInfo", StringComparison.OrdinalIgnoreCase))
                        {
                            AddSecurityGroup(reader);
                        }
                        else if (string.Equals(reader.Name, "nextToken", StringComparison.OrdinalIgnoreCase))
                        {
                            // ReadElementContentAsString also moves the reader past the token's
                            // end tag, so the depth check never sees that tag.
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

        private void AddSecurityGroup(System.Xml.XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;

            // This is the depth of the "securityGroupInfo" start tag, so its matching end tag ends
            // this method and returns the reader to AddSecurityGroups.
            int originalDepth = reader.Depth;

            // Keep reading child nodes until we run out, or hit an end element that's at the same level as node.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "item", StringComparison.OrdinalIgnoreCase))
                        {
                            var sg = new Ec2SecurityGroup(_region);
                            // An item's own end tag lies deeper than originalDepth, so reaching it
                            // does not end this loop.
                            sg.ReadXml(reader);
                            _response.SecurityGroups.Add(sg);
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
        /// The response is created once per instance, so each Unmarshall call on the same instance
        /// adds to and returns this same object.
        /// </summary>
        private readonly DescribeSecurityGroupsResponse _response = new DescribeSecurityGroupsResponse();
    }
}
