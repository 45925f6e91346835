/*
 * Reads an XML load balancer response from a file and turns each member element under
 * LoadBalancerDescriptions into a ClassicLoadBalancer built with the constructor's region.
 * Unmarshall opens the file and gives a fresh reader to AddLoadBalancers, which finds each
 * LoadBalancerDescriptions element. AddLoadBalancer then builds, fills and collects one load
 * balancer per member inside it. Each walker returns on the end element at the depth it started
 * from, and all results go into the response object held in a field.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.ELB;
using Briritor.Extensions.AWSDataGetter.Data.Response.ELB;
using System;
using System.IO;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.ELB
{
    public class DescribeClassicLoadBalancersUnmarshaller : IUnmarshaller<DescribeClassicLoadBalancersResponse, string>
    {
        /// <summary>
        /// Built once and never cleared, so calling Unmarshall twice on one instance appends to the
        /// same list and returns the same object.
        /// </summary>
        private DescribeClassicLoadBalancersResponse _describeLoadBalancersResponse = new DescribeClassicLoadBalancersResponse();

        private string _region;

        public DescribeClassicLoadBalancersUnmarshaller(string region)
        {
            _region = region;
        }

        public DescribeClassicLoadBalancersResponse Unmarshall(string filePath)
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

            // The reader from Unmarshall starts at Depth 0, so the EndElement check fires at the
            // root element's close. A document without LoadBalancerDescriptions adds nothing.
            var depth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (string.Equals(reader.Name, "LoadBalancerDescriptions", StringComparison.OrdinalIgnoreCase))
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
                        // The name test ignores case and applies at any depth under
                        // LoadBalancerDescriptions. What ReadXml consumes decides whether member
                        // elements nested inside one load balancer are picked up here as extra
                        // load balancers.
                        if (string.Equals(reader.Name, "member", StringComparison.OrdinalIgnoreCase))
                        {
                            var loadBalancer = new ClassicLoadBalancer(_region);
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
