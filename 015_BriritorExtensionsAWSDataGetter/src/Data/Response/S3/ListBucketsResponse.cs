using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.S3
{
    /// <summary>
    /// The buckets of the account and their owner.
    /// </summary>
    public class ListBucketsResponse : DataGetterResponse
    {
        public List<Bucket> Buckets { get; set; } = new List<Bucket>();

        public Owner Owner { get; set; }
    }
}
