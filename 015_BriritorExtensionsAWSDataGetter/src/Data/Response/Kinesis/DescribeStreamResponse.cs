using Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.Kinesis
{
    /// <summary>
    /// Unmarshalled reply of a data stream description call.
    /// </summary>
    public class DescribeStreamResponse : DataGetterResponse
    {
        public StreamDescription StreamDescription { get; set; }
    }
}
