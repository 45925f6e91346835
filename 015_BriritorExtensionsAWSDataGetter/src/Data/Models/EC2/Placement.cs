/*
 * Plain holder for where an instance is placed: zone, group, host, tenancy and affinity, all kept
 * as strings.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class Placement
    {
        public string Affinity { get; set; }
        public string AvailabilityZone { get; set; }
        public string GroupName { get; set; }
        public string HostId { get; set; }
        public string Tenancy { get; set; }
    }
}
