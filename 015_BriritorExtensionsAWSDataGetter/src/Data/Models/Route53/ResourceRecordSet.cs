/*
 * A plain holder for one resource record set and its routing options. AliasTarget and GeoLocation
 * stay null unless assigned. When serialized, they and each ResourceRecords item appear as
 * elements with the names given in their attributes.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Route53
{
    public class ResourceRecordSet
    {
        public string DataConnectionName { get; set; }
        [XmlElement("AWS_ROUTE53_RESOURCE_RECORD_ALIAS_TARGET")]
        public AliasTarget AliasTarget { get; set; }
        public string Failover { get; set; }
        [XmlElement("AWS_ROUTE53_RESOURCE_RECORD_GEO_LOCATION")]
        public GeoLocation GeoLocation { get; set; }
        public string HealthCheckId { get; set; }
        public bool? MultiValueAnswer { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
        public string SetIdentifier { get; set; }
        public string TrafficPolicyInstanceId { get; set; }
        public long? TTL { get; set; }
        public string Type { get; set; }
        public long? Weight { get; set; }
        /// <summary>
        /// Starts empty, so XmlSerializer writes nothing for it until items are added; each item
        /// becomes a repeated element with no wrapper.
        /// </summary>
        [XmlElement("AWS_ROUTE53_RESOURCE_RECORDS")]
        public List<ResourceRecord> ResourceRecords { get; set; } = new List<ResourceRecord>();
    }
}
