/*
 * Holds one network interface of an instance for XmlSerializer output. Its association,
 * attachment, group set and private addresses are written under the AWS_EC2_INSTANCE_ element
 * names in their attributes, and all four start null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class InstanceNetworkInterface
    {
        private List<Tag> _tags = new List<Tag>();

        [XmlElement("AWS_EC2_INSTANCE_NETWORK_INTERFACE_ASSOCIATION")]
        public InstanceNetworkInterfaceAssociation Association { get; set; }

        [XmlElement("AWS_EC2_INSTANCE_NETWORK_INTERFACE_ATTACHMENT")]
        public InstanceNetworkInterfaceAttachment Attachment { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Uses the same element name as Instance.GroupSet, so both group lists appear alike in
        /// output.
        /// </summary>
        [XmlElement("AWS_EC2_INSTANCE_GROUP_SET")]
        public List<GroupIdentifier> GroupSet { get; set; }

        public string MacAddress { get; set; }
        public string NetworkInterfaceId { get; set; }
        public string OwnerId { get; set; }
        public string PrivateDnsName { get; set; }
        public string PrivateIpAddress { get; set; }

        /// <summary>
        /// Each InstancePrivateIpAddress is written as its own repeated element, not inside a
        /// wrapper.
        /// </summary>
        [XmlElement("AWS_EC2_INSTANCE_PRIVATE_IP_ADDRESSES")]
        public List<InstancePrivateIpAddress> PrivateIpAddresses { get; set; }
        public bool? SourceDestCheck { get; set; }
        public string Status { get; set; }
        public string SubnetId { get; set; }
        public string CalvinoId { get; set; }
    }
}
