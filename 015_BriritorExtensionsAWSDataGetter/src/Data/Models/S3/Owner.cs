namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// Owner of the buckets of a bucket listing.
    /// </summary>
    public class Owner
    {
        public string DataConnectionName { get; set; }

        public string ID { get; set; }
        public string DisplayName { get; set; }
    }
}
