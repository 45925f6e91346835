using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.S3
{
    /// <summary>
    /// The region constraint of a bucket.
    /// </summary>
    public class GetBucketLocationResponse : DataGetterResponse
    {
        public string Location { get; set; }
    }
}
