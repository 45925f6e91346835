/*
 * Wraps one shard-level metric name so that it is written as its own repeated element.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class ShardLevelMetric
    {
        public string Value { get; set; }
    }

}
