using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    /// <summary>
    /// Load balancer read from an XML response. The list properties stay null until their element
    /// is seen with content, so callers must handle null as well as empty.
    /// </summary>
    public class ApplicationLoadBalancer
    {
        private List<ClassicElbAvailabilityZone> _availabilityZones;
        private List<SecurityGroup> _securityGroups;

        public string DataConnectionName { get; set; }
        public string Region { get; set; }
        public ApplicationLoadBalancer() { }
        public ApplicationLoadBalancer(string region)
        {
            Region = region;
        }

        /// <summary>
        /// Availability zones reuse the classic zone type, which reads only the element's text; the
        /// subnet and zone name child elements of the application zone type are not read here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_AVAILABILITY_ZONES")]
        public List<ClassicElbAvailabilityZone> AvailabilityZones
        {
            get { return _availabilityZones; }
        }

        public string CanonicalHostedZoneID { get; set; }

        // Summary:
        //The date and time the load balancer was created.
        public string CreatedTime { get; set; }

        // Summary:
        //The public DNS name of the load balancer.
        public string DNSName { get; set; }

        // Summary:
        //The Amazon Resource Name (ARN) of the load balancer.
        public string LoadBalancerArn { get; set; }

        // Summary:
        //The name of the load balancer.
        public string LoadBalancerName { get; set; }

        // Summary:
        //The nodes of an internal load balancer have only private IP addresses. The
        //DNS name of an internal load balancer is publicly resolvable to the private
        //IP addresses of the nodes. Therefore, internal load balancers can only route
        //requests from clients with access to the CALVINO for the load balancer.
        //
        //The nodes of an internet-facing load balancer have public IP addresses. The
        //DNS name of an internet-facing load balancer is publicly resolvable to the
        //public IP addresses of the nodes. Therefore, internet-facing load balancers
        //can route requests from clients over the internet.
        public string Scheme { get; set; }
        //
        // Summary:
        //The IDs of the security groups for the load balancer.
        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_SECURITY_GROUPS")]
        public List<SecurityGroup> SecurityGroups
        {
            get { return _securityGroups; }
        }
        //
        // Summary:
        //Information about the state of the load balancer.
        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_STATE")]
        public LoadBalancerState State { get; set; }
        // Summary:
        //The type of load balancer.
        public string Type { get; set; }
        // Summary:
        //[Application Load Balancers] The CALVINO for the load balancer.
        public string CalvinoId { get; set; }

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
        /// Unknown element names fall through with no read, so their children are visited later by
        /// the outer loop and ignored unless they share a name handled here.
        /// </summary>
        private void ReadElement(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;
            string name = reader.Name;
            switch (name)
            {
                // A fresh list replaces any earlier one, so a repeated element keeps only the last
                // group of members.
                case "AvailabilityZones":                  
                    this._availabilityZones = new List<ClassicElbAvailabilityZone>();
                    AddAvailabilityZones(reader);
                    return;
                case "CanonicalHostedZoneID":
                    reader.Read();
                    CanonicalHostedZoneID = reader.Value.Trim();
                    return;
                case "CreatedTime":
                    reader.Read();
                    this.CreatedTime = reader.Value.Trim();
                    return;
                case "DNSName":
                    reader.Read();
                    this.DNSName = reader.Value.Trim();
                    return;
                case "LoadBalancerArn":
                    reader.Read();
                    this.LoadBalancerArn = reader.Value.Trim();
                    return;
                case "LoadBalancerName":
                    reader.Read();
                    this.LoadBalancerName = reader.Value.Trim();
                    return;
                case "Scheme":
                    reader.Read();
                    this.Scheme = reader.Value.Trim();
                    return;
                case "SecurityGroups":
                    _securityGroups = new List<SecurityGroup>();
                    AddSecurityGroups(reader);
                    return;
                // State reads until its own end tag, so the outer loop resumes after the whole
                // State block.
                case "State":
                    this.State = new LoadBalancerState();
                    this.State.ReadXml(reader);
                    return;
                case "Type":
                    reader.Read();
                    this.Type = reader.Value.Trim();
                    return;
                case "CalvinoId":
                    reader.Read();
                    this.CalvinoId = reader.Value.Trim();
                    return;
            }
        }

        /// <summary>
        /// Called with the reader on the list element; only "member" children are collected,
        /// compared case-sensitively, and each member reader consumes its own subtree.
        /// </summary>
        private void AddAvailabilityZones(XmlReader reader)
        {
            // An empty list element has no end tag, so without this return the loop would run on
            // past it into the parent's content.
            if (reader.IsEmptyElement)
                return;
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
                        if (string.Equals(reader.Name, "member"))
                        {
                            var availabilityZone = new ClassicElbAvailabilityZone();
                            availabilityZone.ReadXml(reader);
                            this._availabilityZones.Add(availabilityZone);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Same member-collection loop as the availability zones; the list must already be created
        /// by the caller before this runs.
        /// </summary>
        private void AddSecurityGroups(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;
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
                        if (string.Equals(reader.Name, "member"))
                        {
                            var securityGroup = new SecurityGroup();
                            securityGroup.ReadXml(reader);
                            this._securityGroups.Add(securityGroup);
                        }
                        break;
                }
            }
        }
    }
}
