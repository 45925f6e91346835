/*
 * Paging inputs for listing delivery streams. A null Limit means unset.
 */
namespace Briritor.Extensions.AWS.Data.Requests.Kinesis
{
    public class ListDeliveryStreamsActionRequestParameters
    {
        public string ExclusiveStartDeliveryStreamName { get; set; }
        public int? Limit { get; set; }
    }
}
