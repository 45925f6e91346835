using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.Kinesis
{
    /// <summary>
    /// One page of data stream names; HasMoreStreams says whether a further page follows.
    /// </summary>
    public class ListStreamsResponse : DataGetterResponse
    {
        public List<string> StreamNames { get; } = new List<string>();

        public bool? HasMoreStreams { get; set; }
    }
}
