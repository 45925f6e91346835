using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    // Summary:
    //Describes a load balancer listener.
    public class Listener
    {
        // Summary:
        //The port on which the instance is listening.
        public int? InstancePort { get; set; }

        // Summary:
        //The protocol to use for routing traffic to instances: HTTP, HTTPS, TCP, or
        //SSL.
        public string InstanceProtocol { get; set; }

        // Summary:
        //The port on which the load balancer is listening.
        public int? LoadBalancerPort { get; set; }

        //
        // Summary:
        //The load balancer transport protocol to use for routing: HTTP, HTTPS, TCP,
        //or SSL.
        public string Protocol { get; set; }

        // Summary:
        //The Amazon Resource Name (ARN) of the server certificate.
        public string SSLCertificateId { get; set; }

        public void ReadXml(XmlReader reader)
        {
            int depth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        continue;
                    case XmlNodeType.Element:
                        this.ReadElement(reader);
                        continue;
                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// Port values throw on non-numeric text. Empty port elements leave them null.
        /// </summary>
        private void ReadElement(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;
            string name = reader.Name;
            switch (name)
            {
                case "InstancePort":
                    reader.Read();
                    this.InstancePort = Convert.ToInt32(reader.Value.Trim());
                    return;
                case "InstanceProtocol":
                    reader.Read();
                    this.InstanceProtocol = reader.Value.Trim();
                    return;
                case "LoadBalancerPort":
                    reader.Read();
                    this.LoadBalancerPort = new int?(Convert.ToInt32(reader.Value.Trim()));
                    return;
                case "Protocol":
                    reader.Read();
                    this.Protocol = reader.Value.Trim();
                    return;
                case "SSLCertificateId":
                    reader.Read();
                    this.SSLCertificateId = reader.Value.Trim();
                    return;
            }
        }
    }
}
