/*
 * Plain holder for the EBS details of an instance block device mapping; AttachTime is a plain
 * string and DeleteOnTermination stays null when unset.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class EbsInstanceBlockDevice
    {
        public string AttachTime { get; set; }
        public bool? DeleteOnTermination { get; set; }
        public string Status { get; set; }
        public string VolumeId { get; set; }
    }
}
