/*
 * Pairs an option group name with its membership status for a database instance.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class OptionGroupMembership
    {
        public string OptionGroupName { get; set; }
        public string Status { get; set; }
    }
}
