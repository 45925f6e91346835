/*
 * Holds one machine image's fields for XmlSerializer output. Scalar properties keep their own
 * names. The block device mappings, product codes and state reason are written under the AWS_EC2_
 * element names in their attributes, and each list item becomes a repeated element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class Image
    {
        /// <summary>
        /// XmlSerializer skips Tags; the backing list starts empty, but the setter can replace it
        /// with any list or null.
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
        public string Architecture { get; set; }

        /// <summary>
        /// BlockDeviceMappings and ProductCodes start null and stay null until assigned.
        /// </summary>
        [XmlElement("AWS_EC2_IMAGE_BLOCK_DEVICE_MAPPINGS")]
        public List<BlockDeviceMapping> BlockDeviceMappings { get; set; }
        
        public string CreationDate { get; set; }
        public string Description { get; set; }
        public string Hypervisor { get; set; }
        public string ImageId { get; set; }
        public string ImageLocation { get; set; }
        public string ImageOwnerAlias { get; set; }
        public string ImageType { get; set; }
        public string KernelId { get; set; }
        public string Name { get; set; }
        public string ImageOwnerId { get; set; }
        public string Platform { get; set; }

        [XmlElement("AWS_EC2_PRODUCT_CODES")]
        public List<ProductCode> ProductCodes { get; set; }
        
        public bool? IsPublic { get; set; }
        public string RamdiskId { get; set; }
        public string RootDeviceName { get; set; }
        public string RootDeviceType { get; set; }
        public string SriovNetSupport { get; set; }
        public string ImageState { get; set; }

        [XmlElement("AWS_EC2_STATE_REASON")]
        public StateReason StateReason { get; set; }

        public string VirtualizationType { get; set; }
    }
}
