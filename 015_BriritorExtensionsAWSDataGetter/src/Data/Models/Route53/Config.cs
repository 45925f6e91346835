/*
 * A plain holder for a hosted zone's comment and private-zone flag.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.Route53
{
    public class Config
    {
        public string Comment { get; set; }
        public bool? PrivateZone { get; set; }

        // Constructor
        public Config() { }
    }
}
