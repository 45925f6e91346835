using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.S3
{
    /// <summary>
    /// The public access block of one bucket; null when the reply holds none.
    /// </summary>
    public class GetPublicAccessBlockResponse : DataGetterResponse
    {
        public PublicAccessBlockConfiguration Configuration { get; set; }
    }
}
