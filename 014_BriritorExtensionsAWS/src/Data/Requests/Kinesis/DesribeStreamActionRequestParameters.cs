/*
 * Holds DescribeStream inputs as settable properties. Limit is nullable, so it can stay unset.
 */
namespace Briritor.Extensions.AWS.Data.Requests.Kinesis
{
    public class DesribeStreamActionRequestParameters
    {
        public string StreamName { get; set; }
        public string ExclusiveStartShardId { get; set; }
        public int? Limit { get; set; }

    }
}
