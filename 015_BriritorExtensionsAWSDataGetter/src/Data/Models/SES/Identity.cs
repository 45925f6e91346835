namespace Briritor.Extensions.AWSDataGetter.Data.Models.SES
{
    /// <summary>
    /// One SES identity, an email address or a domain. Values are kept as the text they were read as.
    /// </summary>
    public class Identity
    {
        public string DataConnectionName { get; set; }

        public string Name { get; set; }
    }
}
