/*
 * Models one ExpressRoute circuit peering and the objects nested under it: a peering config with
 * advertised prefixes, traffic statistics, and a route filter with rules, communities and tags.
 * Every class is serializable, and the XmlElement attributes give nested objects and lists
 * prefixed element names. Lists marked XmlElement are written as repeated sibling elements with no
 * wrapper. Each list field is created with its object, so a fresh instance holds empty lists
 * rather than null. Public setters can still replace a list, null included.
 */
using System;
using System.Xml.Serialization;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    [Serializable]
    public class ExpressRouteCircuitPeering
    {
        public string PeeringType { get; set; }
        public string State { get; set; }
        /// <summary>
        /// The ASN and VLAN values are nullable ints, so a missing value stays distinct from zero.
        /// </summary>
        public int? AzureASN { get; set; }
        public int? PeerASN { get; set; }
        public string PrimaryPeerAddressPrefix { get; set; }
        public string SecondaryPeerAddressPrefix { get; set; }
        public string PrimaryAzurePort { get; set; }
        public string SecondaryAzurePort { get; set; }
        public string SharedKey { get; set; }
        public int? VlanId { get; set; }
        /// <summary>
        /// The nested config, stats and route filter are plain references left null until assigned,
        /// unlike the list properties, which start empty.
        /// </summary>
        [XmlElement("ExpressRouteCircuit_Peering_MicrosoftPeeringConfig")]
        public ExpressRouteCircuitPeeringConfig MicrosoftPeeringConfig { get; set; }
        [XmlElement("ExpressRouteCircuit_Peering_Stats")]
        public ExpressRouteCircuitStats Stats { get; set; }
        public string ProvisioningState { get; set; }
        public string GatewayManagerEtag { get; set; }
        public string LastModifiedBy { get; set; }
        [XmlElement("ExpressRouteCircuit_Peering_RouteFilter")]
        public RouteFilter RouteFilter { get; set; }
        public string Name { get; set; }
        public string Etag { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// Groups the rules and tags of a peering's route filter next to its own identity and
    /// provisioning strings.
    /// </summary>
    [Serializable]
    public class RouteFilter
    {
        /// <summary>
        /// With XmlElement on a list, each rule is written as its own
        /// ExpressRouteCircuit_Peering_RouteFilter_Rules element, and reading adds one item per
        /// element to this list.
        /// </summary>
        [XmlElement("ExpressRouteCircuit_Peering_RouteFilter_Rules")]
        public System.Collections.Generic.List<RouteFilterRule> Rules { get { return _rules; } set { _rules = value; } }
        public string ProvisioningState { get; set; }
        public string Etag { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// The field initializer runs on construction whatever its place in the class, so Rules is
        /// non-null until a setter assigns null.
        /// </summary>
        private System.Collections.Generic.List<RouteFilterRule> _rules = new System.Collections.Generic.List<RouteFilterRule>();
        [XmlElement("ExpressRouteCircuit_Peering_RouteFilter_Tags")]
        public System.Collections.Generic.List<Tag> Tags { get { return _tags; } set { _tags = value; } }
        private System.Collections.Generic.List<Tag> _tags = new System.Collections.Generic.List<Tag>();

    }

    /// <summary>
    /// Describes one route filter rule: its access and type strings, the communities it matches and
    /// its own tags.
    /// </summary>
    [Serializable]
    public class RouteFilterRule
    {
        public string Access { get; set; }
        public string RouteFilterRuleType { get; set; }
        private System.Collections.Generic.List<Tag> _tags = new System.Collections.Generic.List<Tag>();
        /// <summary>
        /// Unlike the other lists here, Communities has no XmlElement, so XmlSerializer writes it
        /// as one Communities wrapper holding a Community element per item.
        /// </summary>
        public System.Collections.Generic.List<Community> Communities { get { return _communities; } set { _communities = value; } }
        public string ProvisioningState { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string Etag { get; set; }
        public string Id { get; set; }
        private System.Collections.Generic.List<Community> _communities = new System.Collections.Generic.List<Community>();
        /// <summary>
        /// Tags on a rule get their own element name, separate from route filter tags, so both
        /// lists can share the Tag type under different names.
        /// </summary>
        [XmlElement("ExpressRouteCircuit_Peering_RouteFilter_Rule_Tags")]
        public System.Collections.Generic.List<Tag> Tags { get { return _tags; } set { _tags = value; } }
    }
    [Serializable]
    public class Community
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// Counters are nullable longs, so an absent statistic stays distinct from a zero count.
    /// </summary>
    [Serializable]
    public class ExpressRouteCircuitStats
    {
        public long? PrimarybytesIn { get; set; }
        public long? PrimarybytesOut { get; set; }
        public long? SecondarybytesIn { get; set; }
        public long? SecondarybytesOut { get; set; }
    }

    [Serializable]
    public class ExpressRouteCircuitPeeringConfig
    {
        /// <summary>
        /// Each advertised prefix becomes a repeated
        /// ExpressRouteCircuit_Peering_Config_AdvertisedPublicPrefixes element holding its Value.
        /// </summary>
        [XmlElement("ExpressRouteCircuit_Peering_Config_AdvertisedPublicPrefixes")]
        public System.Collections.Generic.List<AdvertisedPublicPrefix> AdvertisedPublicPrefixes { get { return _advertisedPublicPrefixes; } set { _advertisedPublicPrefixes = value; } }
        public string AdvertisedPublicPrefixesState { get; set; }
        /// <summary>
        /// Nullable, so an absent customer ASN stays distinct from zero.
        /// </summary>
        public int? CustomerASN { get; set; }
        public string RoutingRegistryName { get; set; }
        private System.Collections.Generic.List<AdvertisedPublicPrefix> _advertisedPublicPrefixes = new System.Collections.Generic.List<AdvertisedPublicPrefix>();
    }

    [Serializable]
    public class AdvertisedPublicPrefix
    {
        public string Value { get; set; }
    }
}
