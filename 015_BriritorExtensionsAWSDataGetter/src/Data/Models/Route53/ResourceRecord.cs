/*
 * A plain holder for one record value, null until assigned.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.Route53
{
    public class ResourceRecord
    {
        public string Value { get; set; }
        // Constructor
        public ResourceRecord() { }
    }
}
