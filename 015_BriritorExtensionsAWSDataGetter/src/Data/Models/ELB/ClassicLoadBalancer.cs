/*
 * Builds a classic load balancer record from the XML element describing it, plus a region and data
 * connection name set by the caller. ReadXml walks the element's children until its own end tag
 * and passes each start element to ReadElement. ReadElement copies trimmed text into a string
 * property, hands a nested element to a new child object's ReadXml, or creates a fresh list and
 * fills it through one of the Add methods. Each Add method walks a list element's member children
 * and lets one new item read each member. All of them share one reader, so each step continues
 * from where the previous one stopped.
 */
using System.Collections.Generic;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    public class ClassicLoadBalancer
    {
        /// <summary>
        /// These lists stay null until their list element is read with content, so callers must
        /// check for null before iterating.
        /// </summary>
        private List<ClassicElbAvailabilityZone> _availabilityZones;
        private List<BackendServerDescription> _backendServerDescriptions;
        private List<LoadBalancerInstance> _instances;
        private List<ListenerDescription> _listenerDescriptions;        
        private List<SecurityGroup> _securityGroups;
        private List<Subnet> _subnets;

        /// <summary>
        /// ReadXml sets neither DataConnectionName nor Region; both come from the caller, Region
        /// possibly through the constructor below.
        /// </summary>
        public string DataConnectionName { get; set; }
        public string Region { get; set; }

        public ClassicLoadBalancer() { }

        public ClassicLoadBalancer(string region)
        {
            Region = region;
        }

        /// <summary>
        /// Getter only, so only ReadElement can replace this list; Instances and
        /// ListenerDescriptions also have setters.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_AVAILABILITY_ZONES")]
        public List<ClassicElbAvailabilityZone> AvailabilityZones
        {
            get { return this._availabilityZones; }
        }

        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_BACKEND_SERVER_DESCRIPTIONS")]
        public List<BackendServerDescription> BackendServerDescriptions
        {
            get { return this._backendServerDescriptions; }
        }

        public string CanonicalHostedZoneName { get; set; }

        public string CanonicalHostedZoneNameID { get; set; }

        // Summary:
        //The date and time the load balancer was created, in ISO 8601 date format.
        public string CreatedTime { get; set; }

        // Summary:
        //The DNS name for the load balancer.
        public string DNSName { get; set; }

        // Summary:
        //Information about the health checks conducted on the load balancer.
        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_HEALTHCHECK")]
        public HealthCheck HealthCheck { get; set; }

        // Summary:
        //The IDs of the instances registered with the load balancer.
        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_INSTSANCES")]
        public List<LoadBalancerInstance> Instances
        {
            // The setter lets callers replace the list; ReadElement writes the backing field
            // directly.
            get { return this._instances; }
            set { this._instances = value; }
        }

        // Summary:
        //The listeners used by the load balancer.
        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_LISTENER_DESCRIPTIONS")]
        public List<ListenerDescription> ListenerDescriptions
        {
            get { return this._listenerDescriptions; }
            set { this._listenerDescriptions = value; }
        }

        // Summary:
        //The name of the load balancer.
        public string LoadBalancerName { get; set; }

        /// <summary>
        /// Filled by its own ReadXml when a Policies element is found; otherwise it stays null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_POLICIES")]
        public Policies Policies { get; set; }

        // Summary:
        //The type of load balancer. Valid only for load balancers in a CALVINO.
        public string Scheme { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_SECURITY_GROUPS")]
        public List<SecurityGroup> SecurityGroups
        {
            get { return this._securityGroups; }
        }

        // Summary:
        //The group (owner) and name of the security group that you can use as part
        //of your inbound rules for your load balancer's back-end application instances.
        //Use this for Classic Load Balancers that are inside a CALVINO.
        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_SOURCE_SECURITY_GROUP")]
        public SourceSecurityGroup SourceSecurityGroup { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_SUBNETS")]
        public List<Subnet> Subnets
        {
            get { return this._subnets; }
        }

        // Summary:
        //The ID of the CALVINO for the load balancer.
        public string CalvinoId { get; set; }

        public void ReadXml(XmlReader reader)
        {
            // Depth of the record's own start element; for example, if <member> at depth 3 starts
            // the record, the end tag of child <DNSName> is at depth 4 and is ignored, while
            // </member> at depth 3 ends the loop.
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
                        // ReadElement may consume a whole nested subtree; the next Read then
                        // continues after it.
                        this.ReadElement(reader);
                        continue;
                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// Element names are matched case-sensitively, for example "CALVINOId" and
        /// "SourceSecurityGroup". An element spelled any other way is ignored, and its property
        /// stays null.
        /// </summary>
        private void ReadElement(XmlReader reader)
        {
            // Returning here means an empty list element such as <Instances/> leaves its property
            // null rather than an empty list, and an empty text element leaves its string null.
            if (reader.IsEmptyElement)
                return;
            string name = reader.Name;
            switch (name)
            {
                case "AvailabilityZones":                    
                    this._availabilityZones = new List<ClassicElbAvailabilityZone>();
                    this.AddAvailabilityZones(reader);
                    return;
                case "BackendServerDescriptions":                    
                    this._backendServerDescriptions = new List<BackendServerDescription>();
                    this.AddBackendServerDescriptions(reader);
                    return;
                case "CanonicalHostedZoneName":
                    // Read steps onto the text node; the child's end tag then reaches the ReadXml
                    // loop, which ignores it because it is one level deeper.
                    reader.Read();
                    this.CanonicalHostedZoneName = reader.Value.Trim();
                    return;
                case "CanonicalHostedZoneNameID":
                    reader.Read();
                    this.CanonicalHostedZoneNameID = reader.Value.Trim();
                    return;
                case "CreatedTime":
                    reader.Read();
                    this.CreatedTime = reader.Value.Trim();
                    return;
                case "DNSName":
                    reader.Read();
                    this.DNSName = reader.Value.Trim();
                    return;
                case "HealthCheck":
                    // A new HealthCheck is created for each occurrence and reads up to its own end
                    // tag before control returns here.
                    this.HealthCheck = new HealthCheck();
                    this.HealthCheck.ReadXml(reader);
                    return;
                case "Instances":
                    // Each list element starts a new list, so a repeated Instances element keeps
                    // only the members of the last one.
                    this._instances = new List<LoadBalancerInstance>();
                    this.AddInstances(reader);
                    return;
                case "ListenerDescriptions":
                    this._listenerDescriptions = new List<ListenerDescription>();
                    this.AddListenerDescriptions(reader);
                    return;
                case "LoadBalancerName":
                    reader.Read();
                    this.LoadBalancerName = reader.Value.Trim();
                    return;
                case "Policies":
                    this.Policies = new Policies();
                    this.Policies.ReadXml(reader);
                    return;
                case "Scheme":
                    reader.Read();
                    this.Scheme = reader.Value.Trim();
                    return;
                case "SecurityGroups":
                    this._securityGroups = new List<SecurityGroup>();
                    this.AddSecurityGroups(reader);
                    return;
                // Matches the singular element name and fills the singular property.
                case "SourceSecurityGroup":
                    this.SourceSecurityGroup = new SourceSecurityGroup();
                    this.SourceSecurityGroup.ReadXml(reader);
                    return;
                case "Subnets":
                    this._subnets = new List<Subnet>();
                    this.AddSubnets(reader);
                    return;
                case "CALVINOId":
                    reader.Read();
                    this.CalvinoId = reader.Value.Trim();
                    return;
            }
        }

        private void AddAvailabilityZones(XmlReader reader)
        {
            // An empty list element has no end tag, so without this the loop would look for one at
            // this depth and read on through the parent.
            if (reader.IsEmptyElement)
                return;
            // Depth of the list element; for example, <AvailabilityZones> at depth 4 with <member>
            // children at depth 5 ends the loop at </AvailabilityZones> on depth 4.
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
                        // Elements not named member are passed over, and the match is
                        // case-sensitive.
                        if (string.Equals(reader.Name, "member"))
                        {
                            var availabilityZone = new ClassicElbAvailabilityZone();
                            // ClassicElbAvailabilityZone.ReadXml only steps onto the text node, so
                            // the </member> that follows is one level deeper and this loop passes
                            // over it.
                            availabilityZone.ReadXml(reader);
                            this._availabilityZones.Add(availabilityZone);
                        }
                        break;
                }
            }
        }

        private void AddBackendServerDescriptions(XmlReader reader)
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
                            var description = new BackendServerDescription();
                            // BackendServerDescription.ReadXml reads through its own end tag, so
                            // the member elements inside its PolicyNames are never seen here and
                            // are not mistaken for server descriptions.
                            description.ReadXml(reader);
                            this._backendServerDescriptions.Add(description);
                        }
                        break;
                }
            }
        }

        private void AddInstances(XmlReader reader)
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
                            var instance = new LoadBalancerInstance();
                            // LoadBalancerInstance.ReadXml consumes the member up to its end tag,
                            // so this loop resumes at the next sibling.
                            instance.ReadXml(reader);
                            this._instances.Add(instance);
                        }
                        break;
                }
            }
        }

        private void AddListenerDescriptions(XmlReader reader)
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
                            var listenerDescription = new ListenerDescription();
                            // ListenerDescription.ReadXml consumes the whole member, including the
                            // members of its nested PolicyNames, so those are not added as
                            // listener descriptions.
                            listenerDescription.ReadXml(reader);
                            this._listenerDescriptions.Add(listenerDescription);
                        }
                        break;
                }
            }
        }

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
                            // The loop resumes from wherever SecurityGroup.ReadXml leaves the
                            // reader, and ends only at this list element's own end tag.
                            securityGroup.ReadXml(reader);
                            this._securityGroups.Add(securityGroup);
                        }
                        break;
                }
            }
        }

        private void AddSubnets(XmlReader reader)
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
                            // Same pattern for Subnet: one new item per member child, added in
                            // document order.
                            var subnet = new Subnet();
                            subnet.ReadXml(reader);
                            this._subnets.Add(subnet);
                        }
                        break;
                }
            }
        }
    }
}
