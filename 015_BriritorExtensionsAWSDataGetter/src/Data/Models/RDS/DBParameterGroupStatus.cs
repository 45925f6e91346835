/*
 * Pairs a database instance's parameter group name with its parameter apply status.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class DBParameterGroupStatus
    {
        public string DBParameterGroupName { get; set; }
        public string ParameterApplyStatus { get; set; }
    }
}
