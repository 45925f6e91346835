/*
 * Holds one EC2 instance's fields for XmlSerializer output. Nested objects and lists, such as
 * block device mappings, network interfaces, placement, state and group set, are written under the
 * AWS_EC2_ element names in their attributes, with list items repeated and no wrapper. Everything
 * else keeps its property name. Every member with an XmlElement attribute starts null, and the
 * nullable flags and counts stay null when no value is set.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class Instance
    {
        /// <summary>
        /// Tags is left out of XmlSerializer output; its backing list starts empty and the setter
        /// swaps the whole list.
        /// </summary>
        [XmlIgnore]
        public List<Tag> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        public string DataConnectionName { get; set; }
        public string Region { get; set; }
        private List<Tag> _tags = new List<Tag>();
        public int? AmiLaunchIndex { get; set; }
        public string Architecture { get; set; }

        [XmlElement("AWS_EC2_INSTANCE_BLOCK_DEVICE_MAPPINGS")]
        public List<InstanceBlockDeviceMapping> BlockDeviceMappings { get; set; }

        public string ClientToken { get; set; }
        public bool? EbsOptimized { get; set; }
        public string Hypervisor { get; set; }

        [XmlElement("AWS_EC2_INSTANCE_IAM_INSTANCE_PROFILE")]
        public IamInstanceProfile IamInstanceProfile { get; set; }
        public string ImageId { get; set; }
        public string InstanceId { get; set; }
        public string InstanceLifecycle { get; set; }
        public string InstanceType { get; set; }
        public string KernelId { get; set; }
        public string KeyName { get; set; }
        /// <summary>
        /// LaunchTime is a string, so no date parsing or format check happens here.
        /// </summary>
        public string LaunchTime { get; set; }

        [XmlElement("AWS_EC2_INSTANCE_MONITORING")]
        public Monitoring Monitoring { get; set; }

        [XmlElement("AWS_EC2_INSTANCE_NETWORK_INTERFACES")]
        public List<InstanceNetworkInterface> NetworkInterfaces { get; set; }

        [XmlElement("AWS_EC2_INSTANCE_PLACEMENT")]
        public Placement Placement { get; set; }
        public string Platform { get; set; }
        public string PrivateDnsName { get; set; }
        public string PrivateIpAddress { get; set; }

        /// <summary>
        /// AWS_EC2_PRODUCT_CODES and, further down, AWS_EC2_STATE_REASON are the same element names
        /// Image uses for its matching members.
        /// </summary>
        [XmlElement("AWS_EC2_PRODUCT_CODES")]
        public List<ProductCode> ProductCodes { get; set; }
        public string DnsName { get; set; }
        public string IpAddress { get; set; }
        public string RamdiskId { get; set; }
        public string RootDeviceName { get; set; }
        public string RootDeviceType { get; set; }

        /// <summary>
        /// InstanceNetworkInterface.GroupSet uses this same element name.
        /// </summary>
        [XmlElement("AWS_EC2_INSTANCE_GROUP_SET")]
        public List<GroupIdentifier> GroupSet { get; set; }
        public bool? SourceDestCheck { get; set; }
        public string SpotInstanceRequestId { get; set; }
        public string SriovNetSupport { get; set; }

        [XmlElement("AWS_EC2_INSTANCE_STATE")]
        public InstanceState InstanceState { get; set; }


        [XmlElement("AWS_EC2_STATE_REASON")]
        public StateReason StateReason { get; set; }

        public string Reason { get; set; }
        public string SubnetId { get; set; }
        public string VirtualizationType { get; set; }
        public string CalvinoId { get; set; }
    }
}
