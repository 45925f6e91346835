using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.S3
{
    /// <summary>
    /// The default encryption rules of one bucket.
    /// </summary>
    public class GetBucketEncryptionResponse : DataGetterResponse
    {
        public List<ServerSideEncryptionRule> Rules { get; set; } = new List<ServerSideEncryptionRule>();
    }
}
