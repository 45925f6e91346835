/*
 * Holds one block device mapping of an image; XmlSerializer writes Ebs under the element name
 * AWS_EC2_IMAGE_EBS_BLOCK_DEVICE and the other three under their own names.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class BlockDeviceMapping
    {
        public string DeviceName { get; set; }

        [XmlElement("AWS_EC2_IMAGE_EBS_BLOCK_DEVICE")]
        public EbsBlockDevice Ebs { get; set; }

        public string NoDevice { get; set; }
        public string VirtualName { get; set; }
    }
}
