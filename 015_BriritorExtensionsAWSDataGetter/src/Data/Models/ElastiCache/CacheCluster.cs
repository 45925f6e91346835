/*
 * Models one ElastiCache cache cluster and fills it from the XML element the reader is positioned
 * on. ReadXml loops over descendants and sends each start tag to ReadElement. ReadElement either
 * takes a leaf's trimmed text, converts it to bool or int, or hands the reader to a nested model
 * or a list reader. Each list reader collects children of one element name and stops at its own
 * end tag, tracked by depth, so ReadXml continues with the next sibling. Region and
 * DataConnectionName are never read from XML, and tags carry the CacheClusterId only if the id
 * precedes Tags in the document.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache
{
    public class CacheCluster
    {
        /// <summary>
        /// Null until a non-empty CacheNodes element is read; a repeat of that element replaces the
        /// list.
        /// </summary>
        private List<CacheNode> _cacheNodes;
        private List<CacheSecurityGroupMembership> _cacheSecurityGroups;        
        private List<SecurityGroupMembership> _securityGroups;

        /// <summary>
        /// Unlike the other lists, this one starts empty and is never replaced by reading. Repeated
        /// Tags elements therefore add to it, and Tags is not null unless null is assigned through
        /// the setter.
        /// </summary>
        private List<Tag> _tags = new List<Tag>();

        public string DataConnectionName { get; set; }

        public string Region { get; set; }

        /// <summary>
        /// Stays null when the element is absent or self-closing, which keeps it distinct from a
        /// false reading.
        /// </summary>
        public bool? AutoMinorVersionUpgrade { get; set; }

        /// <summary>
        /// Kept as the raw trimmed text; no date parsing is done.
        /// </summary>
        public string CacheClusterCreateTime { get; set; }

        public string CacheClusterId { get; set; }

        public string CacheClusterStatus { get; set; }

        [XmlElement("AWS_ELASTICACHE_CACHE_NODES")]
        public List<CacheNode> CacheNodes => _cacheNodes;

        public string CacheNodeType { get; set; }

        [XmlElement("AWS_ELASTICACHE_CACHE_PARAMETER_GROUP")]
        public CacheParameterGroupStatus CacheParameterGroup { get; set; }

        [XmlElement("AWS_ELASTICACHE_CACHE_SECURITY_GROUPS")]
        public List<CacheSecurityGroupMembership> CacheSecurityGroups => _cacheSecurityGroups;

        public string CacheSubnetGroupName { get; set; }

        public string ClientDownloadLandingPage { get; set; }

        [XmlElement("AWS_ELASTICACHE_CONFIGURATION_ENDPOINT")]
        public Endpoint ConfigurationEndpoint { get; set; }

        public string Engine { get; set; }

        public string EngineVersion { get; set; }

        [XmlElement("AWS_ELASTICACHE_NOTIFICATION_CONFIGURATION")]
        public NotificationConfiguration NotificationConfiguration { get; set; }

        public int? NumCacheNodes { get; set; }

        [XmlElement("AWS_ELASTICACHE_PENDING_MODIFIED_VALUES")]
        public PendingModifiedValues PendingModifiedValues { get; set; }

        public string PreferredAvailabilityZone { get; set; }

        public string PreferredMaintenanceWindow { get; set; }

        public string ReplicationGroupId { get; set; }

        [XmlElement("AWS_ELASTICACHE_SECURITY_GROUPS")]
        public List<SecurityGroupMembership> SecurityGroups => _securityGroups;

        public int? SnapshotRetentionLimit { get; set; }

        public string SnapshotWindow { get; set; }

        /// <summary>
        /// Left out of XmlSerializer output, unlike the other lists, which carry XmlElement names.
        /// </summary>
        [XmlIgnore]
        public List<Tag> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create this type; Region is left null
        /// here.
        /// </summary>
        public CacheCluster()
        {
        }

        public CacheCluster(string region)
        {
            Region = region;
        }

        public void ReadXml(XmlReader reader)
        {
            // This is the depth of the cluster's start tag. Only the end tag at this depth ends
            // the loop, which leaves the reader on it for the caller.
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

        /// <summary>
        /// Leaf cases call Read once to step onto the text node and take its trimmed Value. The
        /// outer loop then reaches the leaf's end tag and ignores it because that tag is deeper
        /// than entryDepth.
        /// </summary>
        private void ReadElement(XmlReader reader)
        {
            // A self-closing element has no text and no children, so its property or list keeps
            // its current value. For example, CacheNodes stays null for a self-closing CacheNodes.
            if (reader.IsEmptyElement)
            {
                return;
            }

            switch (reader.Name)
            {
                case "AutoMinorVersionUpgrade":
                    reader.Read();
                    // Convert.ToBoolean accepts "true" or "false" in any letter case. Any other
                    // text throws FormatException, which aborts the whole cluster read.
                    AutoMinorVersionUpgrade = Convert.ToBoolean(reader.Value.Trim());
                    break;

                case "CacheClusterCreateTime":
                    reader.Read();
                    CacheClusterCreateTime = reader.Value.Trim();
                    break;

                case "CacheClusterId":
                    reader.Read();
                    CacheClusterId = reader.Value.Trim();
                    break;

                case "CacheClusterStatus":
                    reader.Read();
                    CacheClusterStatus = reader.Value.Trim();
                    break;

                case "CacheNodes":
                    _cacheNodes = new List<CacheNode>();
                    AddCacheNodes(reader);
                    break;

                case "CacheNodeType":
                    reader.Read();
                    CacheNodeType = reader.Value.Trim();
                    break;

                // The nested model gets the reader on this start tag and reads up to the matching
                // end tag, so its children never reach this ReadElement.
                case "CacheParameterGroup":
                    var cacheParameterGroupStatus = new CacheParameterGroupStatus();
                    cacheParameterGroupStatus.ReadXml(reader);
                    CacheParameterGroup = cacheParameterGroupStatus;
                    break;

                case "CacheSecurityGroups":
                    _cacheSecurityGroups = new List<CacheSecurityGroupMembership>();
                    AddCacheSecurityGroups(reader);
                    break;

                case "CacheSubnetGroupName":
                    reader.Read();
                    CacheSubnetGroupName = reader.Value.Trim();
                    break;

                case "ClientDownloadLandingPage":
                    reader.Read();
                    ClientDownloadLandingPage = reader.Value.Trim();
                    break;

                case "ConfigurationEndpoint":
                    var configurationEndpoint = new Endpoint();
                    configurationEndpoint.ReadXml(reader);
                    ConfigurationEndpoint = configurationEndpoint;
                    break;

                case "Engine":
                    reader.Read();
                    Engine = reader.Value.Trim();
                    break;

                case "EngineVersion":
                    reader.Read();
                    EngineVersion = reader.Value.Trim();
                    break;

                case "NotificationConfiguration":
                    var notificationConfiguration = new NotificationConfiguration();
                    notificationConfiguration.ReadXml(reader);
                    NotificationConfiguration = notificationConfiguration;
                    break;

                case "NumCacheNodes":
                    reader.Read();
                    // Convert.ToInt32 turns "3" into 3. Non-numeric text throws FormatException,
                    // and values beyond the int range throw OverflowException.
                    NumCacheNodes = Convert.ToInt32(reader.Value.Trim());
                    break;

                case "PendingModifiedValues":
                    var pendingModifiedValues = new PendingModifiedValues();
                    pendingModifiedValues.ReadXml(reader);
                    PendingModifiedValues = pendingModifiedValues;
                    break;

                case "PreferredAvailabilityZone":
                    reader.Read();
                    PreferredAvailabilityZone = reader.Value.Trim();
                    break;

                case "PreferredMaintenanceWindow":
                    reader.Read();
                    PreferredMaintenanceWindow = reader.Value.Trim();
                    break;

                case "ReplicationGroupId":
                    reader.Read();
                    ReplicationGroupId = reader.Value.Trim();
                    break;

                case "SecurityGroups":
                    _securityGroups = new List<SecurityGroupMembership>();
                    AddSecurityGroups(reader);
                    break;

                case "SnapshotRetentionLimit":
                    reader.Read();
                    SnapshotRetentionLimit = Convert.ToInt32(reader.Value.Trim());
                    break;

                case "SnapshotWindow":
                    reader.Read();
                    SnapshotWindow = reader.Value.Trim();
                    break;

                // No list is created here; AddTags appends to the existing _tags.
                case "Tags":
                    AddTags(reader);
                    break;
            }
        }

        /// <summary>
        /// Walks one Tags element and creates a Tag per Tag child. Each Tag gets CacheClusterId as
        /// it stands at this moment plus a fixed type string. If CacheClusterId was read earlier as
        /// "c1", every tag carries "c1"; if Tags comes first, they carry null.
        /// </summary>
        private void AddTags(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            // This is the depth of the Tags start tag. A Tag end tag is one level deeper and does
            // not stop the loop.
            var entryDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "Tag"))
                        {
                            var tag = new Tag(CacheClusterId, "AWS_ELASTICACHE_CACHECLUSTER");
                            tag.ReadXml(reader);
                            _tags.Add(tag);
                        }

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

        /// <summary>
        /// Collects CacheNode children into _cacheNodes, which ReadElement has just created.
        /// Elements with other names are passed over, but the loop still reads through their
        /// content.
        /// </summary>
        private void AddCacheNodes(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var entryDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "CacheNode"))
                        {
                            var cacheNode = new CacheNode();
                            // CacheNode.ReadXml stops on the CacheNode end tag, one level below
                            // entryDepth, so the next Read moves on to the following sibling.
                            cacheNode.ReadXml(reader);
                            _cacheNodes.Add(cacheNode);
                        }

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

        /// <summary>
        /// This list takes "CacheSecurityGroup" children, while the CALVINO security groups below use
        /// "member".
        /// </summary>
        private void AddCacheSecurityGroups(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var entryDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Only CacheSecurityGroup children are taken here; a member child would be
                        // ignored.
                        if (string.Equals(reader.Name, "CacheSecurityGroup"))
                        {
                            var cacheSecurityGroupMembership = new CacheSecurityGroupMembership();
                            cacheSecurityGroupMembership.ReadXml(reader);
                            _cacheSecurityGroups.Add(cacheSecurityGroupMembership);
                        }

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

        /// <summary>
        /// Collects member children into _securityGroups, which ReadElement creates just before the
        /// call. A self-closing SecurityGroups never gets here because ReadElement returns first,
        /// so the list stays null.
        /// </summary>
        private void AddSecurityGroups(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var entryDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "member"))
                        {
                            var securityGroupMembership = new SecurityGroupMembership();
                            securityGroupMembership.ReadXml(reader);
                            _securityGroups.Add(securityGroupMembership);
                        }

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
    }
}
