/*
 * Plain holder for the EBS settings of an image block device mapping; each nullable flag, size and
 * IOPS value stays null when unset.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class EbsBlockDevice
    {
        public bool? DeleteOnTermination { get; set; }
        public bool? Encrypted { get; set; }
        public int? Iops { get; set; }
        public string SnapshotId { get; set; }
        public int? VolumeSize { get; set; }
        public string VolumeType { get; set; }
    }
}
