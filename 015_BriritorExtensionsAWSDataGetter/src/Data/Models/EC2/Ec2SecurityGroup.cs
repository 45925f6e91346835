/*
 * Models one EC2 security group and fills it by streaming an XmlReader over a group element.
 * ReadXml walks the element's children and copies scalar fields as text. It hands the ingress
 * rules, egress rules and tag set to helper loops, and each helper consumes its own element up to
 * that element's end tag before control returns. Region and DataConnectionName are never read from
 * XML, so the caller sets them.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2;

public class Ec2SecurityGroup
{
    public string DataConnectionName { get; set; }
    public string Region { get; set; }
    /// <summary>
    /// XmlSerializer leaves Tags out; it starts as an empty list and is replaced whole whenever a
    /// non-empty tagSet element is read.
    /// </summary>
    [XmlIgnore]
    public List<Tag> Tags { get; set; } = new();
    /// <summary>
    /// XmlSerializer needs the parameterless constructor; the other one only presets Region.
    /// </summary>
    public Ec2SecurityGroup() { }
    public Ec2SecurityGroup(string region)
    {
        Region = region;
    }

    public string GroupDescription { get; set; }
    public string GroupId { get; set; }
    public string GroupName { get; set; }
    /// <summary>
    /// Both rule lists have no initializer, so they stay null when the XML has no matching element
    /// or that element is empty.
    /// </summary>
    [XmlElement("AWS_EC2_SEC_GROUP_IPPERMISSIONS")]
    public List<IpPermission> IpPermissions { get; set; }
    [XmlElement("AWS_EC2_SEC_GROUP_IPPERMISSIONS_EGRESS")]
    public List<IpPermission> IpPermissionsEgress { get; set; }
    public string OwnerId { get; set; }
    public string CalvinoId { get; set; }


    /// <summary>
    /// Expects the reader on the group's start element and returns on that element's own end tag,
    /// found by depth. With the group at depth 2, its fields sit at 3 and their text at 4, so only
    /// an end tag back at depth 2 stops the loop. Names are lowercased first, so groupId and
    /// GROUPID both match.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        int outerDepth = reader.Depth;

        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    // Empty elements have no text or children and are passed over, leaving the
                    // matching property unchanged.
                    if (!reader.IsEmptyElement)
                    {
                        switch (reader.Name.ToLower())
                        {
                            case "groupdescription":
                                // ReadString leaves the reader on the end tag, so the loop's
                                // next Read moves to the following node.
                                GroupDescription = reader.ReadString();
                                break;

                            case "groupid":
                                GroupId = reader.ReadString();
                                break;

                            case "groupname":
                                GroupName = reader.ReadString();
                                break;

                            case "ippermissions":
                                IpPermissions = UnmarshallIpPermissions(reader);
                                break;

                            case "ippermissionsegress":
                                IpPermissionsEgress = UnmarshallIpPermissions(reader);
                                break;

                            case "ownerid":
                                OwnerId = reader.ReadString();
                                break;

                            case "vpcid":
                                CalvinoId = reader.ReadString();
                                break;

                            // Tags are built with the GroupId read so far, so groupId must come
                            // before tagSet in the XML for the tags to carry it.
                            case "tagset":
                                Tags = UnmarshallTags(reader);
                                break;
                        }
                    }
                    break;

                case XmlNodeType.EndElement:
                    if (reader.Depth == outerDepth)
                    {
                        return;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Called with the reader on an ippermissions or ippermissionsegress start tag; it returns on
    /// that tag's end, so the caller resumes after the whole list. Only non-empty item elements
    /// become rules, and whatever was collected is returned if the input ends first.
    /// </summary>
    private List<IpPermission> UnmarshallIpPermissions(XmlReader reader)
    {
        List<IpPermission> list = new List<IpPermission>();
        var outerDepth = reader.Depth;

        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    if (!reader.IsEmptyElement && string.Equals(reader.Name, "item", StringComparison.OrdinalIgnoreCase))
                    {
                        IpPermission ipPermission = new IpPermission();
                        ipPermission.ReadXml(reader);
                        list.Add(ipPermission);
                    }
                    break;

                case XmlNodeType.EndElement:
                    if (reader.Depth == outerDepth)
                    {
                        return list;
                    }
                    break;
            }
        }

        return list;
    }

    /// <summary>
    /// Runs the same depth-bounded loop as UnmarshallIpPermissions over the tagset element; each
    /// non-empty item becomes a Tag that reads itself.
    /// </summary>
    private List<Tag> UnmarshallTags(XmlReader reader)
    {
        List<Tag> list = new List<Tag>();
        var outerDepth = reader.Depth;

        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    if (!reader.IsEmptyElement && string.Equals(reader.Name, "item", StringComparison.OrdinalIgnoreCase))
                    {
                        Tag tag = new Tag(GroupId, "AWS_EC2_SECURITY_GROUP");
                        tag.ReadXml(reader);
                        list.Add(tag);
                    }
                    break;

                case XmlNodeType.EndElement:
                    if (reader.Depth == outerDepth)
                    {
                        return list;
                    }
                    break;
            }
        }

        return list;
    }
}
