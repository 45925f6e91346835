using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.S3
{
    /// <summary>
    /// The versioning state of one bucket; null when the reply holds none.
    /// </summary>
    public class GetBucketVersioningResponse : DataGetterResponse
    {
        public BucketVersioning Versioning { get; set; }
    }
}
