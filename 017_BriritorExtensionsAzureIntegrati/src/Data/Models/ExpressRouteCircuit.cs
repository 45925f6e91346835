/*
 * XML-serializable model of one ExpressRoute circuit, with its SKU, authorizations, peerings,
 * provider properties and tags nested under element names that carry the ExpressRouteCircuit_
 * prefix given in each XmlElement attribute. The nullable flag and bandwidth stay null when the
 * source gives no value, while states, keys, notes and etags are plain strings.
 */
using Briritor.Extensions.AzureIntegration.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    public class ExpressRouteCircuit : IBriritorData
    {
        public string DataConnectionName { get; set; }

        public string ResourceGroup { get; set; }

        [XmlElement("ExpressRouteCircuit_Sku")]
        public ExpressRouteCircuitSku Sku { get; set; }

        public bool? AllowClassicOperations { get; set; }

        public string CircuitProvisioningState { get; set; }

        public string ServiceProviderProvisioningState { get; set; }

        /// <summary>
        /// Unlike the getter-only lists in DnsZone, RedisCache and Server, Authorizations, Peerings
        /// and Tags here have setters, so a caller can replace a whole list; the initializers only
        /// guarantee a non-null list until that happens.
        /// </summary>
        private List<ExpressRouteCircuitAuthorization> _authorizations = new List<ExpressRouteCircuitAuthorization>();

        [XmlElement("ExpressRouteCircuit_Authorizations")]
        public List<ExpressRouteCircuitAuthorization> Authorizations
        {
            get { return _authorizations; }
            set { _authorizations = value; }
        }

        private List<ExpressRouteCircuitPeering> _peerings = new List<ExpressRouteCircuitPeering>();

        [XmlElement("ExpressRouteCircuit_Peerings")]
        public List<ExpressRouteCircuitPeering> Peerings
        {
            get { return _peerings; }
            set { _peerings = value; }
        }

        public string ServiceKey { get; set; }

        public string ServiceProviderNotes { get; set; }

        [XmlElement("ExpressRouteCircuit_ServiceProviderProperties")]
        public ExpressRouteCircuitServiceProviderProperties ServiceProviderProperties { get; set; }

        public string ProvisioningState { get; set; }

        public string GatewayManagerEtag { get; set; }

        public string Etag { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Location { get; set; }

        private List<Tag> _tags = new List<Tag>();

        [XmlElement("ExpressRouteCircuit_Tags")]
        public List<Tag> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }
    }

    /// <summary>
    /// Provider details written under ExpressRouteCircuit_ServiceProviderProperties;
    /// BandwidthInMbps is an int that stays null when no bandwidth is given.
    /// </summary>
    public class ExpressRouteCircuitServiceProviderProperties
    {
        public string ServiceProviderName { get; set; }

        public string PeeringLocation { get; set; }

        public int? BandwidthInMbps { get; set; }
    }
}
