using Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.Kinesis
{
    /// <summary>
    /// Unmarshalled reply of a delivery stream description call.
    /// </summary>
    public class DescribeDeliveryStreamResponse : DataGetterResponse
    {
        public DeliveryStreamDescription DeliveryStreamDescription { get; set; }
    }
}
