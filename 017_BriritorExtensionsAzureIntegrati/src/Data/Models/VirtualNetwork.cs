/*
 * Models virtual networks as a tree: each network holds tags, an address space with prefixes, DHCP
 * options with DNS servers, and subnets. Each subnet refers to its security group, route table and
 * IP configurations only by Id. Lists here have no setters and start empty, so they are never
 * null, and XmlSerializer fills them by adding items. VirtualNetworkData is the root; its list
 * alone has a setter.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    [System.SerializableAttribute()]
    public class VirtualNetwork : IBriritorData
    {
        /// <summary>
        /// This names the data connection the record came from. It is required by IBriritorData.
        /// </summary>
        public string DataConnectionName { get; set; }

        /// <summary>
        /// Resource group name as a plain string; nothing here links it to a ResourceGroup object.
        /// </summary>
        public string ResourceGroup { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public string Type { get; set; }
        public string Location { get; set; }
        private List<Tag> _tags = new List<Tag>();
        /// <summary>
        /// Written as repeated VirtualNetwork_Tags elements; with no setter, callers can only add
        /// to or clear this list.
        /// </summary>
        [XmlElement("VirtualNetwork_Tags")]
        public List<Tag> Tags { get { return _tags; } }
        public string Etag { get; set; }
        public string ResourceGuid { get; set; }
        public string ProvisioningState { get; set; }
        [XmlElement("VirtualNetwork_AddressSpace")]
        public AddressSpace AddressSpace { get; set; }
        [XmlElement("VirtualNetwork_DhcpOptions")]
        public DhcpOptions DhcpOptions { get; set; }
        private List<Subnet> _subnets = new List<Subnet>();
        [XmlElement("VirtualNetwork_Subnets")]
        public List<Subnet> Subnets { get { return _subnets; } }
    }

    /// <summary>
    /// Holds the network's address prefixes, each a wrapper object with one Value string.
    /// </summary>
    [System.SerializableAttribute()]
    public class AddressSpace
    {
        private List<AddressPrefix> _addressPrefixes = new List<AddressPrefix>();
        [XmlElement("VirtualNetwork_AddressSpace_AddressPrefixes")]
        public List<AddressPrefix> AddressPrefixes { get { return _addressPrefixes; } }
    }

    [System.SerializableAttribute()]
    public class AddressPrefix
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// Holds the DNS servers handed out by DHCP, each a wrapper with one Value string, written as
    /// repeated VirtualNetwork_DhcpOptions_DnsServers elements.
    /// </summary>
    [System.SerializableAttribute()]
    public class DhcpOptions
    {
        private List<DnsServer> _dnsServer = new List<DnsServer>();
        [XmlElement("VirtualNetwork_DhcpOptions_DnsServers")]
        public List<DnsServer> DnsServers { get { return _dnsServer; } }
    }

    [System.SerializableAttribute()]
    public class DnsServer
    {
        public string Value { get; set; }
    }


    /// <summary>
    /// One subnet: identity and state strings, its own address prefix as a single string, and
    /// references to related resources.
    /// </summary>
    [System.SerializableAttribute()]
    public class Subnet
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Etag { get; set; }
        public string ProvisioningState { get; set; }
        public string AddressPrefix { get; set; }
        /// <summary>
        /// The security group, route table and IP configurations each carry only an Id, so
        /// resolving them means matching those Ids against other records.
        /// </summary>
        [XmlElement("VirtualNetwork_Subnet_NetworkSecurityGroup")]
        public NetworkSecurityGroup NetworkSecurityGroup { get; set; }
        [XmlElement("VirtualNetwork_Subnet_RouteTable")]
        public RouteTable RouteTable { get; set; }
        private List<IpConfiguration> _ipConfigurations = new List<IpConfiguration>();
        [XmlElement("VirtualNetwork_Subnet_IpConfigurations")]
        public List<IpConfiguration> IpConfigurations { get { return _ipConfigurations; } }
    }

    [System.SerializableAttribute()]
    public class NetworkSecurityGroup
    {
        public string Id { get; set; }
    }

    [System.SerializableAttribute()]
    public class RouteTable
    {
        public string Id { get; set; }
    }

    [System.SerializableAttribute()]
    public class IpConfiguration
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// Root of the virtual network output, with each network written as a repeated VirtualNetworks
    /// element.
    /// </summary>
    [System.SerializableAttribute()]
    public class VirtualNetworkData
    {
        /// <summary>
        /// Unlike the lists inside VirtualNetwork, this one has a setter, so it can be replaced
        /// wholesale, including with null.
        /// </summary>
        List<VirtualNetwork> _virtualNetworks = new List<VirtualNetwork>();
        [XmlElement("VirtualNetworks")]
        public List<VirtualNetwork> VirtualNetworks { get { return _virtualNetworks; } set { _virtualNetworks = value; } }
    }
}
