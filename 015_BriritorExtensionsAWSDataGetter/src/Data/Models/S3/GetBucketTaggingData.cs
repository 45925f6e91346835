using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// The tags of one bucket, each bound to the bucket.
    /// </summary>
    public class GetBucketTaggingData : DataGetterResponse
    {
        public List<Tag> Tags { get; } = new List<Tag>();
    }
}
