/*
 * Wraps one read replica instance identifier as a single string value.
 */
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class ReadReplicaDBInstanceIdentifier
    {
        public string Value { get; set; }
    }
}
