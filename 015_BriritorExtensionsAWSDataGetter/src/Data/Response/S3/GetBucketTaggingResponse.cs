using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.S3
{
    /// <summary>
    /// The tags of one bucket, each bound to the bucket.
    /// </summary>
    public class GetBucketTaggingResponse : DataGetterResponse
    {
        public List<Tag> Tags { get; set; } = new List<Tag>();
    }
}
