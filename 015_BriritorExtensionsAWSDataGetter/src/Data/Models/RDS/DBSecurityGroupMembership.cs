/*
 * Pairs one database security group name with its membership status for an instance.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class DBSecurityGroupMembership
    {
        public string DBSecurityGroupName { get; set; }
        public string Status { get; set; }
    }
}
