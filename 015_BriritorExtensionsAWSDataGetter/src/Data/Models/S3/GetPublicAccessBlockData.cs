using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// The public access block of one bucket.
    /// </summary>
    public class GetPublicAccessBlockData : DataGetterResponse
    {
        public PublicAccessBlockConfiguration Configuration { get; set; }
    }
}
