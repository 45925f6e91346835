/*
 * Holds one Redshift cluster's description and fills it by walking an XmlReader forward over the
 * cluster's XML element. ReadXml loops over the nodes and hands each start element to ReadElement,
 * and it stops at the end tag whose depth equals its starting depth. ReadElement either reads the
 * following text node into a scalar property, or passes the reader to a nested type's ReadXml or
 * to one of the Add* methods. Each of those consumes the whole sub-tree before returning, so the
 * outer loop resumes after it. The XmlElement and XmlIgnore attributes only shape how
 * XmlSerializer writes the object; the reading code never uses them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class Cluster
    {
        /// <summary>
        /// ReadXml never sets DataConnectionName or Region; they come from their setters or, for
        /// Region, from the region constructor.
        /// </summary>
        public string DataConnectionName { get; set; }
        public string Region { get; set; }
        public bool? AllowVersionUpgrade { get; set; }
        public int? AutomatedSnapshotRetentionPeriod { get; set; }
        public string AvailabilityZone { get; set; }
        public string ClusterCreateTime { get; set; }
        public string ClusterIdentifier { get; set; }
        /// <summary>
        /// XmlSerializer writes each node as its own element with this name, with no wrapping
        /// element. The list is null, so nothing is written, until a clusternodes element with
        /// content has been read.
        /// </summary>
        [XmlElement("AWS_REDSHIFT_CLUSTER_NODES")]
        public List<ClusterNode> ClusterNodes { get { return _clusterNodes; } }
        /// <summary>
        /// Like ClusterNodes, this is null until its element is read. Each later
        /// clusterparametergroups element replaces the list rather than adding to it.
        /// </summary>
        [XmlElement("AWS_REDSHIFT_CLUSTER_PARAMETER_GROUPS")]
        public List<ClusterParameterGroupStatus> ClusterParameterGroups { get { return _clusterParameterGroups; } }
        public string ClusterPublicKey { get; set; }
        public string ClusterRevisionNumber { get; set; }
        [XmlElement("AWS_REDSHIFT_CLUSTER_SECURITY_GROUPS")]
        public List<ClusterSecurityGroupMembership> ClusterSecurityGroups { get { return _clusterSecurityGroups; } }
        /// <summary>
        /// Stays null unless a clustersnapshotcopystatus element with content is read; the same
        /// holds for the other single nested objects below.
        /// </summary>
        [XmlElement("AWS_REDSHIFT_CLUSTER_SNAPSHOT_COPY_STATUS")]
        public ClusterSnapshotCopyStatus ClusterSnapshotCopyStatus { get; set; }
        public string ClusterStatus { get; set; }
        public string ClusterSubnetGroupName { get; set; }
        public string ClusterVersion { get; set; }
        public string DBName { get; set; }
        [XmlElement("AWS_REDSHIFT_CLUSTER_ELASTIC_IP_STATUS")]
        public ElasticIpStatus ElasticIpStatus { get; set; }
        public bool? Encrypted { get; set; }
        [XmlElement("AWS_REDSHIFT_CLUSTER_ENDPOINT")]
        public Endpoint Endpoint { get; set; }
        /// <summary>
        /// Filled from the element named enhancedvpcrouting.
        /// </summary>
        public bool? EnhancedCalvinoRouting { get; set; }
        [XmlElement("AWS_REDSHIFT_CLUSTER_HSMSTATUS")]
        public HsmStatus HsmStatus { get; set; }
        [XmlElement("AWS_REDSHIFT_CLUSTER_IAM_ROLES")]
        public List<ClusterIamRole> IamRoles { get { return _iamRoles; } }
        public string KmsKeyId { get; set; }
        public string MasterUsername { get; set; }
        public string ModifyStatus { get; set; }
        public string NodeType { get; set; }
        public int? NumberOfNodes { get; set; }
        [XmlElement("AWS_REDSHIFT_CLUSTER_PENDING_MODIFIED_VALUES")]
        public PendingModifiedValues PendingModifiedValues { get; set; }
        public string PreferredMaintenanceWindow { get; set; }
        public bool? PubliclyAccessible { get; set; }
        [XmlElement("AWS_REDSHIFT_CLUSTER_RESTORE_STATUS")]
        public RestoreStatus RestoreStatus { get; set; }
        /// <summary>
        /// Filled from the element named vpcid.
        /// </summary>
        public string CalvinoId { get; set; }
        /// <summary>
        /// Filled from the element named vpcsecuritygroups, whose items are CalvinoSecurityGroup
        /// children.
        /// </summary>
        [XmlElement("AWS_REDSHIFT_CLUSTER_CALVINO_SECURITY_GROUPS")]
        public List<CalvinoSecurityGroupMembership> CalvinoSecurityGroups { get { return _calvinoSecurityGroups; } }
        /// <summary>
        /// Left out of XmlSerializer output. Unlike the other lists, it starts empty and is only
        /// appended to, so a second tags element adds to the first instead of replacing it. The
        /// setter swaps the list that AddTags appends to.
        /// </summary>
        [XmlIgnore]
        public List<Tag> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        private List<Tag> _tags = new List<Tag>();

        // Constructors
        public Cluster() { }
        /// <summary>
        /// Only Region is set here, and no element read by ReadXml changes it.
        /// </summary>
        public Cluster(string region)
        {
            Region = region;
        }

        /// <summary>
        /// The caller places the reader on the cluster's start element. Its Depth is the depth the
        /// matching end tag will report, and that end tag ends the loop. Deeper end tags, text and
        /// other node types are passed over. If the input ends first, Read returns false and the
        /// method returns with whatever has been read so far.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int currentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // ReadElement may move the reader onto a text node or past a whole
                        // sub-tree; the next Read continues from there.
                        ReadElement(reader);
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == currentDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Dispatches on the element name, ignoring case. Scalar cases call Read once to step onto
        /// the text node and take its trimmed Value. The child's end tag is then met by the
        /// caller's loop at a deeper depth and ignored. Names with no case fall through without
        /// moving the reader, so the caller's loop walks into that element's children, and any
        /// descendant whose name matches a case is still assigned to this cluster.
        /// </summary>
        private void ReadElement(XmlReader reader)
        {
            // An empty element such as <Encrypted/> has no text and no end tag. Returning here
            // leaves the property unchanged (null for the nullable ones), and no nested reader or
            // list is created for it.
            if (reader.IsEmptyElement)
            {
                return;
            }

            // ToLowerInvariant ignores the current culture. The cases are plain ASCII names.
            switch (reader.Name.ToLowerInvariant())
            {
                // Convert.ToBoolean accepts only True or False in any letter case, with
                // surrounding spaces allowed. Other text, including 1 or 0, throws FormatException
                // out of ReadXml. Example: " true " becomes true.
                case "allowversionupgrade":
                    reader.Read();
                    AllowVersionUpgrade = Convert.ToBoolean(reader.Value.Trim());
                    return;
                // Convert.ToInt32 parses with the current culture. Non-numeric text throws
                // FormatException, and a value outside the Int32 range throws OverflowException.
                // Example: "7" gives 7.
                case "automatedsnapshotretentionperiod":
                    reader.Read();
                    AutomatedSnapshotRetentionPeriod = Convert.ToInt32(reader.Value.Trim());
                    return;
                case "availabilityzone":
                    reader.Read();
                    AvailabilityZone = reader.Value.Trim();
                    return;
                case "clustercreatetime":
                    reader.Read();
                    ClusterCreateTime = reader.Value.Trim();
                    return;
                case "clusteridentifier":
                    reader.Read();
                    ClusterIdentifier = reader.Value.Trim();
                    return;
                // A new list is created before it is filled, so a repeated clusternodes element
                // discards the earlier nodes. This step is also what makes the ClusterNodes getter
                // non-null.
                case "clusternodes":
                    _clusterNodes = new List<ClusterNode>();
                    AddClusterNodes(reader);
                    return;
                case "clusterparametergroups":
                    _clusterParameterGroups = new List<ClusterParameterGroupStatus>();
                    AddClusterParameterGroups(reader);
                    return;
                case "clusterpublickey":
                    reader.Read();
                    ClusterPublicKey = reader.Value.Trim();
                    return;
                case "clusterrevisionnumber":
                    reader.Read();
                    ClusterRevisionNumber = reader.Value.Trim();
                    return;
                case "clustersecuritygroups":
                    _clusterSecurityGroups = new List<ClusterSecurityGroupMembership>();
                    AddClusterSecurityGroups(reader);
                    return;
                // The nested ReadXml starts on this start element and returns at its end tag, so
                // the whole sub-tree is consumed here.
                case "clustersnapshotcopystatus":
                    ClusterSnapshotCopyStatus = new ClusterSnapshotCopyStatus();
                    ClusterSnapshotCopyStatus.ReadXml(reader);
                    return;
                case "clusterstatus":
                    reader.Read();
                    ClusterStatus = reader.Value.Trim();
                    return;
                case "clustersubnetgroupname":
                    reader.Read();
                    ClusterSubnetGroupName = reader.Value.Trim();
                    return;
                case "clusterversion":
                    reader.Read();
                    ClusterVersion = reader.Value.Trim();
                    return;
                case "dbname":
                    reader.Read();
                    DBName = reader.Value.Trim();
                    return;
                case "elasticipstatus":
                    ElasticIpStatus = new ElasticIpStatus();
                    ElasticIpStatus.ReadXml(reader);
                    return;
                case "encrypted":
                    reader.Read();
                    Encrypted = Convert.ToBoolean(reader.Value.Trim());
                    return;
                case "endpoint":
                    Endpoint = new Endpoint();
                    Endpoint.ReadXml(reader);
                    return;
                // The XML name is enhancedvpcrouting; the value goes into EnhancedCalvinoRouting.
                case "enhancedvpcrouting":
                    reader.Read();
                    EnhancedCalvinoRouting = Convert.ToBoolean(reader.Value.Trim());
                    return;
                case "hsmstatus":
                    HsmStatus = new HsmStatus();
                    HsmStatus.ReadXml(reader);
                    return;
                case "iamroles":
                    _iamRoles = new List<ClusterIamRole>();
                    AddClusterIamRoles(reader);
                    return;
                case "kmskeyid":
                    reader.Read();
                    KmsKeyId = reader.Value.Trim();
                    return;
                case "masterusername":
                    reader.Read();
                    MasterUsername = reader.Value.Trim();
                    return;
                case "modifystatus":
                    reader.Read();
                    ModifyStatus = reader.Value.Trim();
                    return;
                case "nodetype":
                    reader.Read();
                    NodeType = reader.Value.Trim();
                    return;
                case "numberofnodes":
                    reader.Read();
                    // Parsed like AutomatedSnapshotRetentionPeriod: current culture, with
                    // FormatException or OverflowException on bad text.
                    NumberOfNodes = Convert.ToInt32(reader.Value.Trim());
                    return;
                case "pendingmodifiedvalues":
                    PendingModifiedValues = new PendingModifiedValues();
                    PendingModifiedValues.ReadXml(reader);
                    return;
                case "preferredmaintenancewindow":
                    reader.Read();
                    PreferredMaintenanceWindow = reader.Value.Trim();
                    return;
                case "publiclyaccessible":
                    reader.Read();
                    PubliclyAccessible = Convert.ToBoolean(reader.Value.Trim());
                    return;
                case "restorestatus":
                    RestoreStatus = new RestoreStatus();
                    RestoreStatus.ReadXml(reader);
                    return;
                // The XML name is vpcid; the trimmed text goes into CalvinoId.
                case "vpcid":
                    reader.Read();
                    CalvinoId = reader.Value.Trim();
                    return;
                // The XML name is vpcsecuritygroups; its items are read by
                // AddCalvinoSecurityGroups.
                case "vpcsecuritygroups":
                    _calvinoSecurityGroups = new List<CalvinoSecurityGroupMembership>();
                    AddCalvinoSecurityGroups(reader);
                    return;
                // _tags is not recreated here, so the tags from every tags element pile up in one
                // list.
                case "tags":
                    AddTags(reader);
                    return;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the Tag children of a tags element into _tags. Each Tag receives the
        /// ClusterIdentifier read so far, so the result depends on element order: if tags comes
        /// before clusteridentifier, every tag gets null.
        /// </summary>
        private void AddTags(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            // The depth of the tags start element; the loop ends at the end tag with the same
            // depth.
            int currentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Matching ignores case. Children with other names are not consumed, so
                        // the loop keeps reading inside them, and a Tag nested deeper is also
                        // collected.
                        if (String.Equals(reader.Name, "Tag", StringComparison.OrdinalIgnoreCase))
                        {
                            // Every tag built here is passed the same fixed "AWS_REDSHIFT_CLUSTER"
                            // string along with the cluster id.
                            Tag tag = new Tag(ClusterIdentifier, "AWS_REDSHIFT_CLUSTER");
                            tag.ReadXml(reader);
                            _tags.Add(tag);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == currentDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fills _clusterNodes, which ReadElement has just created, in document order. It uses the
        /// same depth-bounded loop as AddTags, and ClusterNode.ReadXml reads each matching child up
        /// to that child's own end tag.
        /// </summary>
        private void AddClusterNodes(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            int currentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Element tag name is 'member' in lower case
                        if (String.Equals(reader.Name, "member", StringComparison.OrdinalIgnoreCase))
                        {
                            // ClusterNode.ReadXml leaves the reader on this member's end tag,
                            // which is deeper than currentDepth, so the loop goes on to the next
                            // member.
                            ClusterNode clusterNode = new ClusterNode();
                            clusterNode.ReadXml(reader);
                            _clusterNodes.Add(clusterNode);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == currentDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Same loop for ClusterParameterGroup children. Each group reads its own nested parameter
        /// status list before it is added.
        /// </summary>
        private void AddClusterParameterGroups(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            int currentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Element tag name is 'ClusterParameterGroup' in capital letters
                        if (String.Equals(reader.Name, "ClusterParameterGroup", StringComparison.OrdinalIgnoreCase))
                        {
                            ClusterParameterGroupStatus clusterParameterGroup = new ClusterParameterGroupStatus();
                            clusterParameterGroup.ReadXml(reader);
                            _clusterParameterGroups.Add(clusterParameterGroup);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == currentDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Same loop for ClusterSecurityGroup children, added to the list ReadElement created just
        /// before the call.
        /// </summary>
        private void AddClusterSecurityGroups(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            int currentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Element tag name is 'ClusterSecurityGroup' in capital letters
                        if (String.Equals(reader.Name, "ClusterSecurityGroup", StringComparison.OrdinalIgnoreCase))
                        {
                            ClusterSecurityGroupMembership clusterSecurityGroup = new ClusterSecurityGroupMembership();
                            clusterSecurityGroup.ReadXml(reader);
                            _clusterSecurityGroups.Add(clusterSecurityGroup);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == currentDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Same loop for ClusterIamRole children. ApplyStatus and IamRoleArn come from each role's
        /// own ReadXml.
        /// </summary>
        private void AddClusterIamRoles(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            int currentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Element tag name is 'ClusterIamRole' in capital letters
                        if (String.Equals(reader.Name, "ClusterIamRole", StringComparison.OrdinalIgnoreCase))
                        {
                            ClusterIamRole clusterIamRole = new ClusterIamRole();
                            clusterIamRole.ReadXml(reader);
                            _iamRoles.Add(clusterIamRole);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == currentDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Collects CalvinoSecurityGroup children into the list created by the caller.
        /// </summary>
        private void AddCalvinoSecurityGroups(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            int currentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Element tag name is 'CalvinoSecurityGroup' in capital letters
                        if (String.Equals(reader.Name, "CalvinoSecurityGroup", StringComparison.OrdinalIgnoreCase))
                        {
                            CalvinoSecurityGroupMembership calvinoSecurityGroup = new CalvinoSecurityGroupMembership();
                            calvinoSecurityGroup.ReadXml(reader);
                            // Items keep their document order. A child with another name is
                            // skipped, but its contents are still scanned.
                            _calvinoSecurityGroups.Add(calvinoSecurityGroup);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == currentDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// These back the getter-only list properties. Each is null until ReadElement meets its
        /// element and replaces it with a new list.
        /// </summary>
        private List<ClusterIamRole> _iamRoles;
        private List<ClusterNode> _clusterNodes;
        private List<ClusterParameterGroupStatus> _clusterParameterGroups;
        private List<ClusterSecurityGroupMembership> _clusterSecurityGroups;
        private List<CalvinoSecurityGroupMembership> _calvinoSecurityGroups;
    }
}
