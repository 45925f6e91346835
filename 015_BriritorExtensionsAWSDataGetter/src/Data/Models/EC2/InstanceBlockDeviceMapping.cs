/*
 * Pairs an instance's device name with its attached EBS volume, which XmlSerializer writes as
 * AWS_EC2_INSTANCE_EBS_INSTANCE_BLOCK_DEVICE.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class InstanceBlockDeviceMapping
    {
        public string DeviceName { get; set; }

        [XmlElement("AWS_EC2_INSTANCE_EBS_INSTANCE_BLOCK_DEVICE")]
        public EbsInstanceBlockDevice Ebs { get; set; }
    }
}
