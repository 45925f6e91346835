using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.Kinesis
{
    /// <summary>
    /// One page of delivery stream names; HasMoreDeliveryStreams says whether a further page follows.
    /// </summary>
    public class ListDeliveryStreamsResponse : DataGetterResponse
    {
        public List<string> DeliveryStreamNames { get; } = new List<string>();

        public bool? HasMoreDeliveryStreams { get; set; }
    }
}
