/*
 * Holds an interface attachment's details; AttachTime stays a string and the nullable members stay
 * null when no value is set.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class InstanceNetworkInterfaceAttachment
    {
        public string AttachmentId { get; set; }
        public string AttachTime { get; set; }
        public bool? DeleteOnTermination { get; set; }
        public int? DeviceIndex { get; set; }
        public string Status { get; set; }
    }
}
