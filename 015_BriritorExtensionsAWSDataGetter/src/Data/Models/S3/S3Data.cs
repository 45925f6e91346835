using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// Root of the S3 data for XML export. Buckets and tags are added to the get-only lists,
    /// which are never null.
    /// </summary>
    public class S3Data
    {
        [XmlElement("AWS_S3_BUCKETS")]
        public List<Bucket> Buckets { get; } = new List<Bucket>();

        [XmlElement("AWS_S3_TAGS")]
        public List<Tag> Tags { get; } = new List<Tag>();
    }
}
