/*
 * Reads an XML load balancer response from a file and turns each member element under
 * LoadBalancers into an ApplicationLoadBalancer built with the region given to the constructor.
 * Unmarshall opens the file and passes a fresh reader to AddLoadBalancers. AddLoadBalancers walks
 * to each LoadBalancers element and hands it to AddLoadBalancer, which builds, fills and collects
 * one load balancer per member. Each walker returns at the end element whose depth equals the
 * depth it started at. Every result is added to the one response object held in a field.
 */
using System;
using System.IO;

using Briritor.Extensions.AWSDataGetter.Data.Models.ELB;
using Briritor.Extensions.AWSDataGetter.Data.Response.ELB;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.ELB
{
    public class DescribeApplicationLoadBalancersUnmarshaller : IUnmarshaller<DescribeApplicationLoadBalancersResponse, string>
    {
        /// <summary>
        /// Created once per instance and never reset, so a second Unmarshall call on the same
        /// instance adds to the same list and returns the same object.
        /// </summary>
        private DescribeApplicationLoadBalancersResponse _describeLoadBalancersResponse = new DescribeApplicationLoadBalancersResponse();

        private string _region;

        public DescribeApplicationLoadBalancersUnmarshaller(string region)
        {
            _region = region;
        }

        public DescribeApplicationLoadBalancersResponse Unmarshall(string filePath)
        {
            using (var stringReader = new StreamReader(filePath))
            using (var reader = System.Xml.XmlReader.Create(stringReader))
            {
                AddLoadBalancers(reader);
            }

            return _describeLoadBalancersResponse;
        }

        private void AddLoadBalancers(System.Xml.XmlReader reader)
        {
            if (reader.IsEmptyElement) return;

            // On the fresh reader from Unmarshall, Depth is 0, so this loop returns at the root
            // element's close tag. A document with no LoadBalancers element adds nothing.
            var depth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (string.Equals(reader.Name, "LoadBalancers", StringComparison.OrdinalIgnoreCase))
                        {
                            AddLoadBalancer(reader);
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

        private void AddLoadBalancer(System.Xml.XmlReader reader)
        {
            if (reader.IsEmptyElement) return;

            var depth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        // Matched case-insensitively at any depth below LoadBalancers. Whatever
                        // ReadXml leaves unread therefore decides whether nested member elements
                        // are also taken as further load balancers.
                        if (string.Equals(reader.Name, "member", StringComparison.OrdinalIgnoreCase))
                        {
                            var loadBalancer = new ApplicationLoadBalancer(_region);
                            loadBalancer.ReadXml(reader);
                            _describeLoadBalancersResponse.LoadBalancers.Add(loadBalancer);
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
