/*
 * Holds the name of one availability zone, used by Subnet.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class AvailabilityZone
    {
        public string Name { get; set; }
    }
}
