/*
 * Turns a JSON listing of virtual networks into a ListOfVirtualNetworksResponse. Each network gets
 * its tags, address space, DNS servers and subnets, and each subnet gets its security group, route
 * table and IP configuration ids. The whole file is read, cleaned through
 * StringExtensions.CleanInvalidXmlCharsEx and walked with an AlfaJsonReader. Each private method
 * records the reader's depth on entry, reads until the matching end at that depth, and hands
 * nested objects or arrays to a lower method, which reads them through. Results gather in the
 * per-thread _response, replaced before parsing and returned afterwards.
 */
using System.IO;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using QuanoLix;
using Newtonsoft.Json;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
    /// <summary>
    /// Response Unmarshaller for ListOfVirtualNetworks operation.
    /// </summary>
    public class ListOfVirtualNetworksJsonUnmarshaller : AzureUnmarshaller<ListOfVirtualNetworksResponse>
    {
        /// <summary>
        /// One shared instance serves every caller; the response field is kept per thread, so
        /// concurrent calls on it do not overlap.
        /// </summary>
        private static readonly ListOfVirtualNetworksJsonUnmarshaller _instance = new();

        /// <summary>
        /// Replaced on every public Unmarshall call. The helpers only add to it, so they must run
        /// inside that call.
        /// </summary>
        [System.ThreadStatic]
        private static ListOfVirtualNetworksResponse _response;

        private ListOfVirtualNetworksJsonUnmarshaller() { }

        /// <summary>
        /// Returns instance.
        /// </summary>
        public static ListOfVirtualNetworksJsonUnmarshaller Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Unmarshaller operation.
        /// </summary>
        public override ListOfVirtualNetworksResponse Unmarshall(string filePath)
        {
            // Must precede parsing, since UnmarshallVirtualNetwork adds each finished network
            // straight to _response.
            _response = new ListOfVirtualNetworksResponse();
            using (var stringReader = new StringReader(StringExtensions.CleanInvalidXmlCharsEx(File.ReadAllText(filePath))))
            using (var reader = new AlfaJsonReader(stringReader))
                Unmarshall(reader);
            return _response;
        }

        /// <summary>
        /// Unmarshall operation.
        /// </summary>
        private void Unmarshall(AlfaJsonReader reader)
        {
            var originalDepth = reader.Depth;
            // Only the "value" property is acted on. Everything else in the outer object is read
            // past without being stored.
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty &&
                    reader.Value.ToString().ToLowerInvariant() == "value")
                    UnmarshallVirtualNetworks(reader);
            }
        }

        /// <summary>
        /// Unmarshall response.
        /// </summary>
        private void UnmarshallVirtualNetworks(AlfaJsonReader reader)
        {
            var originalDepth = reader.Depth;
            // Ends at the array end found at the depth recorded on the "value" property. Arrays
            // inside a network never reach this loop, because UnmarshallVirtualNetwork reads each
            // network object through its own closing brace.
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
            {
                if (reader.IsObjectStart)
                    UnmarshallVirtualNetwork(reader);
            }
        }

        /// <summary>
        /// Unmarshall response.
        /// </summary>
        private void UnmarshallVirtualNetwork(AlfaJsonReader reader)
        {
            var originalDepth = reader.Depth;
            var virtualNetwork = new VirtualNetwork();
            // Every property below the network object reaches the switch unless a helper has
            // already read it, which is why some cases carry depth guards. With the object start
            // at depth 2, name, id and etag count only at depth 3, and provisioningState only at
            // depth 3 or 4, so same-named properties deeper down are ignored. Unguarded cases such
            // as type and location take a match at any depth, and the last one read wins.
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty)
                {
                    var element = reader.Value.ToString().ToLowerInvariant();
                    switch (element)
                    {
                        case "name" when reader.Depth == originalDepth + 1:
                            virtualNetwork.Name = reader.ReadAsString();
                            break;
                        case "id" when reader.Depth == originalDepth + 1:
                            virtualNetwork.Id = reader.ReadAsString();
                            // ResourceGroup is derived from the id at once so that tags read later
                            // can copy it. Tags read before "id" get no resource group.
                            virtualNetwork.ResourceGroup = GetResourceGroupFromId(virtualNetwork.Id);
                            break;
                        case "type":
                            virtualNetwork.Type = reader.ReadAsString();
                            break;
                        case "location":
                            virtualNetwork.Location = reader.ReadAsString();
                            break;
                        case "tags":
                            UnmarshallTags(reader, virtualNetwork);
                            break;
                        case "etag" when reader.Depth == originalDepth + 1:
                            virtualNetwork.Etag = reader.ReadAsString();
                            break;
                        case "resourceguid":
                            virtualNetwork.ResourceGuid = reader.ReadAsString();
                            break;
                        case "provisioningstate" when reader.Depth <= originalDepth + 2:
                            virtualNetwork.ProvisioningState = reader.ReadAsString();
                            break;
                        case "addressspace":
                            UnmarshallAddressSpace(reader, virtualNetwork);
                            break;
                        case "dhcpoptions":
                            UnmarshallDhcpOptions(reader, virtualNetwork);
                            break;
                        case "subnets":
                            UnmarshallSubnets(reader, virtualNetwork);
                            break;
                    }
                }
            }
            // Added once the loop ends, whether at the network's closing brace or at the end of
            // input.
            _response.VirtualNetworks.Add(virtualNetwork);
        }

        /// <summary>
        /// Unmarshall tags.
        /// </summary>
        private void UnmarshallTags(AlfaJsonReader reader, VirtualNetwork vn)
        {
            // Each tags property becomes one Tag keyed by its original-case name. ResourceName and
            // ResourceGroup copy what the network holds at this point, so they are set only if
            // name and id came earlier in the object.
            var originalDepth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString();
                    var tag = new Tag();
                    tag.Key = key;
                    tag.Value = reader.ReadAsString();
                    tag.ResourceName = vn.Name;
                    tag.ResourceType = "VirtualNetwork";
                    tag.ResourceGroup = vn.ResourceGroup;
                    vn.Tags.Add(tag);
                }
            }
        }

        /// <summary>
        /// Unmarshall addressSpace.
        /// </summary>
        private void UnmarshallAddressSpace(AlfaJsonReader reader, VirtualNetwork virtualNetwork)
        {
            var originalDepth = reader.Depth;
            // A new AddressSpace replaces any earlier one, so it exists before
            // UnmarshallAddressPrefixes, called only from here, adds to its list.
            virtualNetwork.AddressSpace = new AddressSpace();
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty &&
                    reader.Value.ToString().ToLowerInvariant() == "addressprefixes")
                    UnmarshallAddressPrefixes(reader, virtualNetwork);
            }
        }

        /// <summary>
        /// Unmarshall addressPrefixes.
        /// </summary>
        private void UnmarshallAddressPrefixes(AlfaJsonReader reader, VirtualNetwork virtualNetwork)
        {
            // Depth is taken on the property name, and one Read then steps onto its value.
            var originalDepth = reader.Depth;
            reader.Read();
            // A lone string, rather than an array, is stored as one prefix as it stands. Unlike
            // array items, it is kept even when empty. A null or object value adds nothing.
            if (!reader.IsArrayStart && reader.TokenType == JsonToken.String)
            {
                var addressPrefix = new AddressPrefix { Value = reader.Value.ToString() };
                virtualNetwork.AddressSpace.AddressPrefixes.Add(addressPrefix);
                return;
            }
            if (!reader.IsArrayStart) return;
            // Array items that are not strings are skipped and empty strings are dropped. The loop
            // ends at the array end that sits at the property's depth.
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
            {
                if (reader.TokenType == JsonToken.String)
                {
                    var value = reader.Value.ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        var addressPrefix = new AddressPrefix { Value = value };
                        virtualNetwork.AddressSpace.AddressPrefixes.Add(addressPrefix);
                    }
                }
            }
        }

        /// <summary>
        /// Unmarshall dhcpOptions.
        /// </summary>
        private void UnmarshallDhcpOptions(AlfaJsonReader reader, VirtualNetwork virtualNetwork)
        {
            var originalDepth = reader.Depth;
            // Replaced whenever the property appears, so DhcpOptions exists before
            // UnmarshallDnsServers, called only from here, adds to it.
            virtualNetwork.DhcpOptions = new DhcpOptions();
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty &&
                    reader.Value.ToString().ToLowerInvariant() == "dnsservers")
                    UnmarshallDnsServers(reader, virtualNetwork);
            }
        }

        /// <summary>
        /// Unmarshall dnsServers.
        /// </summary>
        private void UnmarshallDnsServers(AlfaJsonReader reader, VirtualNetwork virtualNetwork)
        {
            var originalDepth = reader.Depth;
            reader.Read();
            // Follows the same shape rules as address prefixes. A lone string becomes one
            // DnsServer even if empty, an array contributes its non-empty strings, and any other
            // value adds none.
            if (!reader.IsArrayStart && reader.TokenType == JsonToken.String)
            {
                var dnsServer = new DnsServer { Value = reader.Value.ToString() };
                virtualNetwork.DhcpOptions.DnsServers.Add(dnsServer);
                return;
            }
            if (!reader.IsArrayStart) return;
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
            {
                if (reader.TokenType == JsonToken.String)
                {
                    var value = reader.Value.ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        var dnsServer = new DnsServer { Value = value };
                        virtualNetwork.DhcpOptions.DnsServers.Add(dnsServer);
                    }
                }
            }
        }

        /// <summary>
        /// Unmarshall subnets.
        /// </summary>
        private void UnmarshallSubnets(AlfaJsonReader reader, VirtualNetwork virtualNetwork)
        {
            var originalDepth = reader.Depth;
            // Depth is taken on the "subnets" property name. Each subnet object is read through by
            // UnmarshallSubnet, so only the array's own end at that depth stops this loop.
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
            {
                if (reader.IsObjectStart)
                    UnmarshallSubnet(reader, virtualNetwork);
            }
        }

        /// <summary>
        /// Unmarshall subnet.
        /// </summary>
        private void UnmarshallSubnet(AlfaJsonReader reader, VirtualNetwork virtualNetwork)
        {
            var originalDepth = reader.Depth;
            var subnet = new Subnet();
            // Properties of nested objects without a helper may reach this switch, so the
            // subnet's own fields are taken only at the subnet's own depths.
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty)
                {
                    var element = reader.Value.ToString().ToLowerInvariant();
                    switch (element)
                    {
                        case "name" when reader.Depth == originalDepth + 1:
                            subnet.Name = reader.ReadAsString();
                            break;
                        case "id" when reader.Depth == originalDepth + 1:
                            subnet.Id = reader.ReadAsString();
                            break;
                        case "etag" when reader.Depth == originalDepth + 1:
                            subnet.Etag = reader.ReadAsString();
                            break;
                        case "provisioningstate" when reader.Depth <= originalDepth + 2:
                            subnet.ProvisioningState = reader.ReadAsString();
                            break;
                        // Taken at any depth within the subnet, with a later match overwriting an
                        // earlier one.
                        case "addressprefix":
                            subnet.AddressPrefix = reader.ReadAsString();
                            break;
                        case "networksecuritygroup":
                            UnmarshallNetworkSecurityGroup(reader, subnet);
                            break;
                        case "routetable":
                            UnmarshallRouteTable(reader, subnet);
                            break;
                        case "ipconfigurations":
                            UnmarshallIpConfigurations(reader, subnet);
                            break;
                    }
                }
            }
            // The subnet joins the network's list once its object has been read through, or when
            // input runs out.
            virtualNetwork.Subnets.Add(subnet);
        }

        /// <summary>
        /// Unmarshall networkSecurityGroup.
        /// </summary>
        private void UnmarshallNetworkSecurityGroup(AlfaJsonReader reader, Subnet subnet)
        {
            var originalDepth = reader.Depth;
            // Created whenever the property appears, even if no id is found inside. Any "id" at
            // any depth within the object is taken, and the last one read wins.
            subnet.NetworkSecurityGroup =
                new NetworkSecurityGroup();
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty &&
                    reader.Value.ToString().ToLowerInvariant() == "id")
                    subnet.NetworkSecurityGroup.Id = reader.ReadAsString();
            }
        }

        /// <summary>
        /// Unmarshall routeTable.
        /// </summary>
        private void UnmarshallRouteTable(AlfaJsonReader reader, Subnet subnet)
        {
            var originalDepth = reader.Depth;
            // Works like the security group: the object is created on sight and keeps the last
            // "id" found inside.
            subnet.RouteTable =
                new RouteTable();
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty &&
                    reader.Value.ToString().ToLowerInvariant() == "id")
                    subnet.RouteTable.Id = reader.ReadAsString();
            }
        }

        /// <summary>
        /// Unmarshall ipConfigurations.
        /// </summary>
        private void UnmarshallIpConfigurations(AlfaJsonReader reader, Subnet subnet)
        {
            var originalDepth = reader.Depth;
            // Each array element that is an object becomes one IpConfiguration; other tokens are
            // read past.
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
            {
                if (reader.IsObjectStart)
                    UnmarshallIpConfiguration(reader, subnet);
            }
        }

        /// <summary>
        /// Unmarshall ipConfiguration.
        /// </summary>
        private void UnmarshallIpConfiguration(AlfaJsonReader reader, Subnet subnet)
        {
            var originalDepth = reader.Depth;
            var ipConfiguration = new IpConfiguration();
            // Only properties named id are read, at any depth within the configuration, and when
            // several occur the last one read is kept.
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty &&
                    reader.Value.ToString().ToLowerInvariant() == "id")
                    ipConfiguration.Id = reader.ReadAsString();
            }
            // Added even when no id was found, leaving Id unset.
            subnet.IpConfigurations.Add(ipConfiguration);
        }
    }
}
