/*
 * Groups hosted zones, record sets and tags for XML output. Each list starts empty, and
 * XmlSerializer writes every item as a repeated element with the attribute's name, without a
 * wrapping element. Unlike HostedZone.Tags, these tags are included in the output.
 */
using System.Xml;
using System.Xml.Serialization;
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Route53
{
    public class Route53Data
    {
        [XmlElement("AWS_ROUTE53_HOSTED_ZONE")]
        public List<HostedZone> HostedZones { get; set; } = new List<HostedZone>();
        [XmlElement("AWS_ROUTE53_RESOURCE_RECORD_SETS")]
        public List<ResourceRecordSet> ResourceRecordSets { get; set; } = new List<ResourceRecordSet>();
        [XmlElement("AWS_ROUTE53_TAGS")]
        public List<Tag> Tags { get; set; } = new List<Tag>();

        // Constructor
        public Route53Data() { }
    }
}
