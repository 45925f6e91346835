using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// The buckets of a data connection and their owner.
    /// </summary>
    public class ListBucketsData : DataGetterResponse
    {
        public List<Bucket> Buckets { get; } = new List<Bucket>();

        public Owner Owner { get; set; }
    }
}
