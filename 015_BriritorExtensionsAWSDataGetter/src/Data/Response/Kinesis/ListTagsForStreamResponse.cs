using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.Kinesis
{
    /// <summary>
    /// One page of the tags of a data stream; HasMoreTags says whether a further page follows.
    /// </summary>
    public class ListTagsForStreamResponse : DataGetterResponse
    {
        public List<Tag> Tags { get; } = new List<Tag>();

        public bool? HasMoreTags { get; set; }
    }
}
