using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// One S3 bucket as listed, with the region, encryption rules, versioning state and public
    /// access block that are looked up for it afterwards. Dates are kept as the text they were
    /// read as.
    /// </summary>
    public class Bucket
    {
        public string DataConnectionName { get; set; }

        public string Name { get; set; }
        public string CreationDate { get; set; }
        public string Region { get; set; }

        public List<ServerSideEncryptionRule> EncryptionRules { get; set; } = new List<ServerSideEncryptionRule>();
        public BucketVersioning Versioning { get; set; }
        public PublicAccessBlockConfiguration PubAccessBlockConfig { get; set; }
    }
}
