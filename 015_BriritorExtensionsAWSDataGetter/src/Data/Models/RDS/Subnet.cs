/*
 * Holds one subnet's identifier, status and availability zone; the zone is written as a nested
 * element with a fixed name.
 */
using QuanoLix;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class Subnet
    {
        [XmlElement("AWS_RDS_INSTANCE_AVAILABILITY_ZONE")]
        public AvailabilityZone SubnetAvailabilityZone { get; set; }
        public string SubnetIdentifier { get; set; }
        public string SubnetStatus { get; set; }
    }
}
