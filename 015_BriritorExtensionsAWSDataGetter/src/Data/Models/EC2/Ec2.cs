/*
 * Holds EC2 and network models: hand-written XmlReader parsers that fill some of them from XML,
 * and plain classes shaped for XmlSerializer output. Each ReadXml starts on an element and records
 * its depth. It then walks the nodes below it, matches child names after lower-casing, and returns
 * at the end tag of that same depth. A nested structure is parsed by creating a child object or
 * list and calling its reader on the current element, which consumes through that element's end
 * tag before control returns to the parent loop. A list comes from a wrapper element whose
 * non-empty item children each become one entry.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Briritor.Extensions.AWSDataGetter.Factories;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    /// <summary>
    /// One permission rule, read from an element whose children hold the ports, the protocol and
    /// four nested lists. The lists stay null until their wrapper element is read, and the ports
    /// stay 0 when absent.
    /// </summary>
    public class IpPermission
    {
        public int FromPort { get; set; }

        /// <summary>
        /// XmlSerializer writes each entry as its own element with this name, with no wrapper; the
        /// other list attributes below work the same way.
        /// </summary>
        [XmlElement("AWS_EC2_SEC_GROUP_IPPERM_USERIDGROUPPAIRS")]
        public List<UserIdGroupPair> UserIdGroupPairs { get; set; }

        public string IpProtocol { get; set; }

        [XmlElement("AWS_EC2_SEC_GROUP_IPPERM_IPRANGES")]
        public List<IpRange> IpRanges { get; set; }

        [XmlElement("AWS_EC2_SEC_GROUP_IPPERM_IPV6RANGES")]
        public List<Ipv6Range> Ipv6Ranges { get; set; }

        [XmlElement("AWS_EC2_SEC_GROUP_IPPERM_PREFIXLISTIDS")]
        public List<PrefixListId> PrefixListIds { get; set; }

        public int ToPort { get; set; }

        /// <summary>
        /// startDepth is the depth of the element the reader stands on at entry, so the end tag at
        /// that depth is the permission's own closing tag and ends the call. Unknown child elements
        /// are stepped over node by node, and a known name is matched wherever it occurs below the
        /// start element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Empty elements are skipped because they produce no EndElement node. A
                        // list reader started on one would never find its own end tag and would
                        // read on into the following nodes. Their properties keep their defaults.
                        if (!reader.IsEmptyElement)
                        {
                            // Names are lower-cased before matching, so "fromPort" and "FromPort"
                            // both match.
                            switch (reader.Name.ToLower())
                            {
                                case "fromport":
                                    // ToInt32 throws on non-numeric text. ReadString leaves the
                                    // reader on the end tag, so the next Read moves to the
                                    // following node.
                                    FromPort = XmlConvert.ToInt32(reader.ReadString());
                                    break;
                                // Each list reader is handed the reader on the wrapper element and
                                // returns on its end tag. The items' own children, such as a
                                // description, therefore never reach this switch.
                                case "groups":
                                    UserIdGroupPairs = UnmarshallUserIdGroupPairs(reader);
                                    break;
                                case "ipprotocol":
                                    IpProtocol = reader.ReadString();
                                    break;
                                case "ipranges":
                                    IpRanges = UnmarshallIpRanges(reader);
                                    break;
                                case "ipv6ranges":
                                    Ipv6Ranges = UnmarshallIpV6Ranges(reader);
                                    break;
                                case "prefixlistids":
                                    PrefixListIds = UnmarshallPrefixListIds(reader);
                                    break;
                                case "toport":
                                    ToPort = XmlConvert.ToInt32(reader.ReadString());
                                    break;
                            }
                        }

                        break;
                    // End tags of children lie deeper and fall through; only the start element's
                    // own end tag stops the read.
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Builds one UserIdGroupPair per non-empty item element below the wrapper the reader
        /// stands on. A wrapper with no items gives an empty list, and if input runs out the
        /// entries collected so far are returned. Example: a groups element with two item children
        /// yields two entries and leaves the reader on the groups end tag.
        /// </summary>
        private List<UserIdGroupPair> UnmarshallUserIdGroupPairs(XmlReader reader)
        {
            List<UserIdGroupPair> _list = new List<UserIdGroupPair>();
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Item names match regardless of case. Other elements are passed over, and
                        // each item's reader consumes through that item's end tag, so elements
                        // inside an item are not seen by this loop.
                        if (!reader.IsEmptyElement && string.Equals(reader.Name, "item", StringComparison.OrdinalIgnoreCase))
                        {
                            UserIdGroupPair _obj = new UserIdGroupPair();
                            _obj.ReadXml(reader);
                            _list.Add(_obj);
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return _list;
                        }

                        break;
                }
            }

            return _list;
        }

        /// <summary>
        /// Same walk as UnmarshallUserIdGroupPairs, producing one IpRange per non-empty item.
        /// </summary>
        private List<IpRange> UnmarshallIpRanges(XmlReader reader)
        {
            List<IpRange> _list = new List<IpRange>();
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement && string.Equals(reader.Name, "item", StringComparison.OrdinalIgnoreCase))
                        {
                            IpRange _obj = new IpRange();
                            _obj.ReadXml(reader);
                            _list.Add(_obj);
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return _list;
                        }

                        break;
                }
            }

            return _list;
        }

        /// <summary>
        /// Same walk as UnmarshallUserIdGroupPairs, producing one Ipv6Range per non-empty item.
        /// </summary>
        private List<Ipv6Range> UnmarshallIpV6Ranges(XmlReader reader)
        {
            List<Ipv6Range> _list = new List<Ipv6Range>();
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement && string.Equals(reader.Name, "item", StringComparison.OrdinalIgnoreCase))
                        {
                            Ipv6Range _obj = new Ipv6Range();
                            _obj.ReadXml(reader);
                            _list.Add(_obj);
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return _list;
                        }

                        break;
                }
            }

            return _list;
        }

        /// <summary>
        /// Same walk as UnmarshallUserIdGroupPairs, producing one PrefixListId per non-empty item.
        /// </summary>
        private List<PrefixListId> UnmarshallPrefixListIds(XmlReader reader)
        {
            List<PrefixListId> _list = new List<PrefixListId>();
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement && string.Equals(reader.Name, "item", StringComparison.OrdinalIgnoreCase))
                        {
                            PrefixListId _obj = new PrefixListId();
                            _obj.ReadXml(reader);
                            _list.Add(_obj);
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return _list;
                        }

                        break;
                }
            }

            return _list;
        }
    }

    /// <summary>
    /// One group reference within a permission, read from an item element; the vpcId and
    /// vpcPeeringConnectionId children fill CalvinoId and CalvinoPeeringConnectionId.
    /// </summary>
    public class UserIdGroupPair
    {

        public string Description { get; set; }

        public string GroupId { get; set; }

        public string GroupName { get; set; }

        public string PeeringStatus { get; set; }

        public string UserId { get; set; }

        public string CalvinoId { get; set; }

        public string CalvinoPeeringConnectionId { get; set; }

        /// <summary>
        /// Called with the reader on the item's start element. It returns on that item's end tag,
        /// so the list reader continues with the next item. Children not named here are stepped
        /// over, and a child that appears twice keeps its later text.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            switch (reader.Name.ToLower())
                            {
                                case "description":
                                    Description = reader.ReadString();
                                    break;
                                case "groupid":
                                    GroupId = reader.ReadString();
                                    break;
                                case "groupname":
                                    GroupName = reader.ReadString();
                                    break;
                                case "peeringstatus":
                                    PeeringStatus = reader.ReadString();
                                    break;
                                case "userid":
                                    UserId = reader.ReadString();
                                    break;
                                case "vpcid":
                                    CalvinoId = reader.ReadString();
                                    break;
                                case "vpcpeeringconnectionid":
                                    CalvinoPeeringConnectionId = reader.ReadString();
                                    break;
                            }
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }
    }

    /// <summary>
    /// An IPv4 range entry: the cidrIp child fills CidrIp and description fills Description, and a
    /// missing child leaves its property null.
    /// </summary>
    public class IpRange
    {

        public string CidrIp { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Same depth rule as IpPermission.ReadXml: returns at the end tag whose depth equals the
        /// item's.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            switch (reader.Name.ToLower())
                            {
                                case "cidrip":
                                    CidrIp = reader.ReadString();
                                    break;
                                case "description":
                                    Description = reader.ReadString();
                                    break;
                            }
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }
    }

    /// <summary>
    /// An IPv6 range entry: the cidrIpv6 child fills CidrIpv6, and a missing child leaves its
    /// property null.
    /// </summary>
    public class Ipv6Range
    {
        public string CidrIpv6 { get; set; }

        public string Description { get; set; }

        public void ReadXml(XmlReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            switch (reader.Name.ToLower())
                            {
                                case "cidripv6":
                                    CidrIpv6 = reader.ReadString();
                                    break;
                                case "description":
                                    Description = reader.ReadString();
                                    break;
                            }
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }
    }

    /// <summary>
    /// The prefixListId child fills Id, not a property named after that element.
    /// </summary>
    public class PrefixListId
    {
        public string Description { get; set; }

        public string Id { get; set; }

        public void ReadXml(XmlReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            switch (reader.Name.ToLower())
                            {
                                case "description":
                                    Description = reader.ReadString();
                                    break;
                                case "prefixlistid":
                                    Id = reader.ReadString();
                                    break;
                            }
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }
    }

    /// <summary>
    /// A plain code and message pair; unlike the classes around it, it has no reader of its own.
    /// </summary>
    public class StateReason
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// One subnet. DataConnectionName and Region are not read from XML: Region can come from the
    /// constructor, and DataConnectionName is left to the caller. Tags starts as an empty list, and
    /// reading a tagSet element replaces that list rather than appending to it.
    /// </summary>
    public class Ec2Subnet
    {
        public string DataConnectionName { get; set; }

        public string Region { get; set; }

        [XmlIgnore]
        public List<Tag> Tags { get; set; } = new List<Tag>();

        public bool? AssignIpv6AddressOnCreation { get; set; }

        public string AvailabilityZone { get; set; }

        public string AvailabilityZoneId { get; set; }

        public int? AvailableIpAddressCount { get; set; }

        public string CidrBlock { get; set; }

        public bool? DefaultForAz { get; set; }

        /// <summary>
        /// Null until an ipv6CidrBlockAssociationSet element is read.
        /// </summary>
        [XmlElement("AWS_EC2_SUBNET_IPV6CIDRBLOCKASSOCSET")]
        public List<SubnetIpv6CidrBlockAssociation> Ipv6CidrBlockAssociationSet { get; set; }

        public bool? MapPublicIpOnLaunch { get; set; }

        public string OutpostArn { get; set; }

        public string OwnerId { get; set; }

        public string State { get; set; }

        public string SubnetArn { get; set; }

        public string SubnetId { get; set; }

        public string CalvinoId { get; set; }

        /// <summary>
        /// The public parameterless constructor lets XmlSerializer create instances.
        /// </summary>
        public Ec2Subnet()
        {
        }

        /// <summary>
        /// Sets only Region; all other values come from ReadXml or the caller.
        /// </summary>
        public Ec2Subnet(string region)
        {
            Region = region;
        }

        /// <summary>
        /// The reader must be on the subnet's start element, and names are matched after
        /// lower-casing. Scalars are converted with ReadElementContentAs methods. Booleans accept
        /// "true", "false", "1" or "0", and any other text throws. availableIpAddressCount must be
        /// a valid Int32.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            switch (reader.Name.ToLower())
                            {
                                case "assignipv6addressoncreation":
                                    AssignIpv6AddressOnCreation = reader.ReadElementContentAsBoolean();
                                    break;
                                case "availabilityzone":
                                    AvailabilityZone = reader.ReadElementContentAsString();
                                    break;
                                case "availabilityzoneid":
                                    AvailabilityZoneId = reader.ReadElementContentAsString();
                                    break;
                                case "availableipaddresscount":
                                    AvailableIpAddressCount = reader.ReadElementContentAsInt();
                                    break;
                                case "cidrblock":
                                    CidrBlock = reader.ReadElementContentAsString();
                                    break;
                                case "defaultforaz":
                                    DefaultForAz = reader.ReadElementContentAsBoolean();
                                    break;
                                // The association reader consumes the whole set, including each
                                // block's state element. The state child inside a block state
                                // therefore reaches SubnetCidrBlockState and never overwrites this
                                // subnet's State.
                                case "ipv6cidrblockassociationset":
                                    Ipv6CidrBlockAssociationSet = UnmarshallIpv6CidrBlockAssociationSet(reader);
                                    break;
                                case "mappubliciponlaunch":
                                    MapPublicIpOnLaunch = reader.ReadElementContentAsBoolean();
                                    break;
                                case "outpostarn":
                                    OutpostArn = reader.ReadElementContentAsString();
                                    break;
                                case "ownerid":
                                    OwnerId = reader.ReadElementContentAsString();
                                    break;
                                case "state":
                                    State = reader.ReadElementContentAsString();
                                    break;
                                case "subnetarn":
                                    SubnetArn = reader.ReadElementContentAsString();
                                    break;
                                case "subnetid":
                                    SubnetId = reader.ReadElementContentAsString();
                                    break;
                                // Tags are built with the SubnetId read so far, so the subnetId
                                // element has to come before tagSet in the input for the tags to
                                // carry it.
                                case "tagset":
                                    Tags = UnmarshallTags(reader);
                                    break;
                                case "vpcid":
                                    CalvinoId = reader.ReadElementContentAsString();
                                    break;
                            }
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Same item walk as the IpPermission list readers: one SubnetIpv6CidrBlockAssociation per
        /// non-empty item, returning at the set's end tag.
        /// </summary>
        private List<SubnetIpv6CidrBlockAssociation> UnmarshallIpv6CidrBlockAssociationSet(XmlReader reader)
        {
            List<SubnetIpv6CidrBlockAssociation> _list = new List<SubnetIpv6CidrBlockAssociation>();
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement && string.Equals(reader.Name, "item", StringComparison.OrdinalIgnoreCase))
                        {
                            SubnetIpv6CidrBlockAssociation _obj = new SubnetIpv6CidrBlockAssociation();
                            _obj.ReadXml(reader);
                            _list.Add(_obj);
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return _list;
                        }

                        break;
                }
            }

            return _list;
        }

        /// <summary>
        /// Each tag is created with the subnet's current SubnetId and the fixed text
        /// "AWS_EC2_SUBNET" before its own ReadXml runs. The method returns the list at the tagSet
        /// end tag.
        /// </summary>
        private List<Tag> UnmarshallTags(XmlReader reader)
        {
            List<Tag> _list = new List<Tag>();
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement && string.Equals(reader.Name, "item", StringComparison.OrdinalIgnoreCase))
                        {
                            Tag _obj = new Tag(SubnetId, "AWS_EC2_SUBNET");
                            _obj.ReadXml(reader);
                            _list.Add(_obj);
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return _list;
                        }

                        break;
                }
            }

            return _list;
        }
    }

    /// <summary>
    /// One IPv6 block of a subnet. Its ipv6CidrBlockState child becomes a nested
    /// SubnetCidrBlockState object, written under its own element name.
    /// </summary>
    public class SubnetIpv6CidrBlockAssociation
    {
        public string AssociationId { get; set; }

        public string Ipv6CidrBlock { get; set; }

        [XmlElement("AWS_EC2_SUBNET_IPV6CIDRBLOCKASSOCSET_IPV6BLOCKSTATE")]
        public SubnetCidrBlockState Ipv6CidrBlockState { get; set; }

        /// <summary>
        /// Called on an item element; it returns at that item's end tag so the set reader can move
        /// to the next item.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            switch (reader.Name.ToLower())
                            {
                                case "associationid":
                                    AssociationId = reader.ReadElementContentAsString();
                                    break;
                                case "ipv6cidrblock":
                                    Ipv6CidrBlock = reader.ReadElementContentAsString();
                                    break;
                                // A fresh state object is made each time the element appears, so a
                                // repeated element replaces the earlier one. Its reader starts on
                                // this element and returns at its end tag, after which this loop
                                // continues with the next sibling.
                                case "ipv6cidrblockstate":
                                    Ipv6CidrBlockState = new SubnetCidrBlockState();
                                    Ipv6CidrBlockState.ReadXml(reader);
                                    break;
                            }
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }
    }

    /// <summary>
    /// State and status text of one IPv6 block, filled from the children of an ipv6CidrBlockState
    /// element.
    /// </summary>
    public class SubnetCidrBlockState
    {
        public string State { get; set; }

        public string StatusMessage { get; set; }

        /// <summary>
        /// The depth is taken on the ipv6CidrBlockState element, so the association's later
        /// children are left to the association's own loop.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            switch (reader.Name.ToLower())
                            {
                                case "state":
                                    State = reader.ReadElementContentAsString();
                                    break;
                                case "statusmessage":
                                    StatusMessage = reader.ReadElementContentAsString();
                                    break;
                            }
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }
    }

    /// <summary>
    /// A storage volume and its attachments. It has no XML reader, so every value comes from the
    /// code that builds it. Attachments is null until assigned, while Tags starts empty and is kept
    /// out of the volume's serialized element.
    /// </summary>
    public class Volume
    {
        public string DataConnectionName { get; set; }

        public string Region { get; set; }

        [XmlElement("AWS_EC2_VOLUME_ATTACHMENTS")]
        public List<VolumeAttachment> Attachments { get; set; }

        public string AvailabilityZone { get; set; }

        public string CreateTime { get; set; }

        public bool? Encrypted { get; set; }

        public int? Iops { get; set; }

        public string KmsKeyId { get; set; }

        public int? Size { get; set; }

        public string SnapshotId { get; set; }

        public string Status { get; set; }

        [XmlIgnore]
        public List<Tag> Tags { get; set; } = new List<Tag>();

        public string VolumeId { get; set; }

        public string VolumeType { get; set; }
    }

    /// <summary>
    /// One attachment record of a volume, written as an AWS_EC2_VOLUME_ATTACHMENTS element inside
    /// its volume; it has no reader, so its values come from the caller.
    /// </summary>
    public class VolumeAttachment
    {
        public string AttachTime { get; set; }

        public bool? DeleteOnTermination { get; set; }

        public string Device { get; set; }

        public string InstanceId { get; set; }

        public string Status { get; set; }

        public string VolumeId { get; set; }

    }

    /// <summary>
    /// A virtual network. Tags are excluded from its own XML element and exported through
    /// CalvinoData.Tags.
    /// </summary>
    public class Calvino
    {
        /// <summary>
        /// No reader fills this class; DataConnectionName and Region, like the other values, are
        /// set by the code that builds it.
        /// </summary>
        public string DataConnectionName { get; set; }

        public string Region { get; set; }

        public string CidrBlock { get; set; }

        public string DhcpOptionsId { get; set; }

        public string InstanceTenancy { get; set; }

        public bool? IsDefault { get; set; }

        public string State { get; set; }

        [XmlIgnore]
        public List<Tag> Tags { get; set; } = new List<Tag>();

        public string CalvinoId { get; set; }
    }

    /// <summary>
    /// Container written as flat runs of AWS_VPCS and AWS_CALVINO_TAGS elements, with no wrappers.
    /// Both lists start empty, so an empty container writes no child elements.
    /// </summary>
    public class CalvinoData
    {
        [XmlElement("AWS_VPCS")]
        public List<Calvino> Vpcs { get; set; } = new List<Calvino>();

        [XmlElement("AWS_CALVINO_TAGS")]
        public List<Tag> Tags { get; set; } = new List<Tag>();
    }
}
