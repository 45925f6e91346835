/*
 * Holds DescribeDeliveryStream inputs. A null Limit stays distinct from zero.
 */
namespace Briritor.Extensions.AWS.Data.Requests.Kinesis
{
    public class DesribeDeliveryStreamActionRequestParameters
    {
        public string DeliveryStreamName { get; set; }
        public string ExclusiveStartDestinationId { get; set; }
        public int? Limit { get; set; }
    }
}
