/*
 * Holds the public IP, public DNS name and IP owner of an interface association.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class InstanceNetworkInterfaceAssociation
    {
        public string IpOwnerId { get; set; }
        public string PublicDnsName { get; set; }
        public string PublicIp { get; set; }
    }
}
