/*
 * XML-serializable model of DNS zones: DnsData wraps a list of DnsZone records, and each zone
 * carries its name servers and tags as lists. Because XmlElement sits on a list property,
 * XmlSerializer writes each item as a repeated element with that name, with no wrapper element
 * around them.
 */
using Briritor.Extensions.AzureIntegration.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    public class DnsData
    {
        private List<DnsZone> _dnsZones = new List<DnsZone>();

        [XmlElement("DnsZones")]
        public List<DnsZone> DnsZones { get { return _dnsZones; } set { _dnsZones = value; } }
    }

    public class DnsZone : IBriritorData
    {
        public string DataConnectionName { get; set; }

        public string ResourceGroup { get; set; }

        public string Etag { get; set; }

        public long? MaxNumberOfRecordSets { get; set; }

        public long? NumberOfRecordSets { get; set; }

        /// <summary>
        /// NameServers has only a getter, so XmlSerializer fills it by adding to the list created
        /// here, and the initializer keeps it from ever being null.
        /// </summary>
        private List<NameServer> _nameServers = new List<NameServer>();

        [XmlElement("DnsZone_NameServers")]
        public List<NameServer> NameServers
        {
            get { return _nameServers; }
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Location { get; set; }

        private List<Tag> _tags = new List<Tag>();

        [XmlElement("DnsZone_Tags")]
        public List<Tag> Tags
        {
            get { return _tags; }
        }
    }

    public class NameServer
    {
        public string Value { get; set; }
    }
}
