using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// The versioning state of one bucket.
    /// </summary>
    public class GetBucketVersioningData : DataGetterResponse
    {
        public BucketVersioning Versioning { get; set; }
    }
}
