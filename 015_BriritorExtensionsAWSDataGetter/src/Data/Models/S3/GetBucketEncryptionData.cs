using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// The default encryption rules of one bucket.
    /// </summary>
    public class GetBucketEncryptionData : DataGetterResponse
    {
        public List<ServerSideEncryptionRule> Rules { get; set; } = new List<ServerSideEncryptionRule>();
    }
}
