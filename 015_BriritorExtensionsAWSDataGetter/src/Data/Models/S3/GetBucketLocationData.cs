using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// The region a bucket lives in.
    /// </summary>
    public class GetBucketLocationData : DataGetterResponse
    {
        public string Location { get; set; }
    }
}
