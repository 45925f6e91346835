/*
 * Response type that carries a single delivery stream description, which stays null until a caller
 * sets it.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class DescribeDeliveryStreamData : DataGetterResponse
    {
        public DeliveryStreamDescription DeliveryStreamDescription { get; set; }
    }
}
