/*
 * A plain holder for one hosted zone. The constructor creates Tags empty, and XmlSerializer leaves
 * the tags out, while Config is written as an element with the attribute's name.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Route53
{
    public class HostedZone
    {
        public string DataConnectionName { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string CallerReference { get; set; }
        [XmlElement("AWS_ROUTE53_HOSTED_ZONE_CONFIG")]
        public Config Config { get; set; }
        /// <summary>
        /// A non-nullable ulong, so it is 0 rather than null when never assigned.
        /// </summary>
        public ulong ResourceRecordSetCount { get; set; }
        [XmlIgnore]
        public List<Tag> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }
        public string CalvinoId { get; set; }
        
        private List<Tag> _tags;
        
        // Constructor
        public HostedZone()
        {
            _tags = new List<Tag>();
        }
    }
}
