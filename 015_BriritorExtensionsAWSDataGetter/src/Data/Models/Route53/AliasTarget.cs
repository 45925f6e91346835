/*
 * A plain holder for an alias target's DNS name, hosted zone id and target-health flag, filled by
 * whoever assigns it.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.Route53
{
    public class AliasTarget
    {
        public string DNSName { get; set; }
        public bool? EvaluateTargetHealth { get; set; }
        public string HostedZoneId { get; set; }
        // Constructor
        public AliasTarget() { }
    }
}
