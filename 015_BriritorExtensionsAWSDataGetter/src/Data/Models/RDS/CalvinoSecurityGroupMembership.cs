/*
 * Holds a database instance's membership in one security group: group id and status.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class CalvinoSecurityGroupMembership
    {
        public string Status { get; set; }
        public string CalvinoSecurityGroupId { get; set; }
    }
}
