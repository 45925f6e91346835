/*
 * Parses Direct Connect virtual interfaces from JSON, including their nested array of route filter
 * prefixes, and carries them in a response type. VirtualInterface.ReadJson walks the object's
 * properties. When it reaches routeFilterPrefixes, it hands the reader to AddRouteFilterPrefixes.
 * That method builds one RouteFilterPrefix per object in the array and leaves the reader on the
 * array end. The outer loop then carries on with the next property until it reaches the object end
 * at its own starting depth.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Briritor.Extensions.AWSDataGetter.Data.Response;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect
{
    /// <summary>
    /// One element of a virtual interface's prefix array; only its cidr property is kept.
    /// </summary>
    public class RouteFilterPrefix
    {
        public string Cidr { get; set; }

        /// <summary>
        /// Stops at the first object end it reads and leaves the reader there, so
        /// AddRouteFilterPrefixes continues with the next element of the array.
        /// </summary>
        public void ReadJson(AlfaJsonReader reader)
        {
            while (reader.Read())
            {
                if (reader.IsObjectEnd)
                {
                    break;
                }

                if (reader.IsProperty)
                {
                    // The name is lower-cased, so "Cidr" and "cidr" both match; every other
                    // property is passed over.
                    if (reader.Value.ToString().ToLower() == "cidr")
                    {
                        Cidr = reader.ReadAsString();
                    }
                }
            }
        }
    }
    
    public class VirtualInterface
    {

        /// <summary>
        /// ReadJson does not set this; it is left for the caller.
        /// </summary>
        public string DataConnectionName { get; set; }

        public string AmazonAddress { get; set; }

        public int? Asn { get; set; }

        public string AuthKey { get; set; }

        public string ConnectionId { get; set; }

        public string CustomerAddress { get; set; }

        public string CustomerRouterConfig { get; set; }

        public string Location { get; set; }
        
        public string OwnerAccount { get; set; }

        /// <summary>
        /// Fixed list instance: prefixes from each routeFilterPrefixes property read are appended
        /// to it, and it is never cleared.
        /// </summary>
        private readonly List<RouteFilterPrefix> _routeFilterPrefixes = new List<RouteFilterPrefix>();

        /// <summary>
        /// XmlSerializer writes each prefix as its own element with this name, with no wrapper
        /// element around the list.
        /// </summary>
        [XmlElement("AWS_DIRECTCONNECT_VIRTUAL_INTERFACE_ROUTE_FILTER_PREFIXES")]
        public List<RouteFilterPrefix> RouteFilterPrefixes => _routeFilterPrefixes;

        public string VirtualGatewayId { get; set; }

        public string VirtualInterfaceId { get; set; }

        public string VirtualInterfaceName { get; set; }

        public string VirtualInterfaceState { get; set; }

        public string VirtualInterfaceType { get; set; }

        public int? Vlan { get; set; }

        /// <summary>
        /// The prefix array and its objects are consumed inside AddRouteFilterPrefixes. This loop
        /// therefore resumes after the array end and still stops only at the object end of its
        /// entry depth.
        /// </summary>
        public void ReadJson(AlfaJsonReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == startDepth)
                {
                    break;
                }

                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "amazonaddress":
                            AmazonAddress = reader.ReadAsString();
                            break;
                        case "asn":
                            // ReadAsInt32 gives a nullable value, so Asn stays null when the
                            // property is absent.
                            Asn = reader.ReadAsInt32();
                            break;
                        case "authkey":
                            AuthKey = reader.ReadAsString();
                            break;
                        case "connectionid":
                            ConnectionId = reader.ReadAsString();
                            break;
                        case "customeraddress":
                            CustomerAddress = reader.ReadAsString();
                            break;
                        case "customerrouterconfig":
                            CustomerRouterConfig = reader.ReadAsString();
                            break;
                        case "location":
                            Location = reader.ReadAsString();
                            break;
                        case "owneraccount":
                            OwnerAccount = reader.ReadAsString();
                            break;
                        // At this point the reader stands on the property name;
                        // AddRouteFilterPrefixes reads the array tokens that follow it.
                        case "routefilterprefixes":
                            AddRouteFilterPrefixes(reader);
                            break;
                        case "virtualgatewayid":
                            VirtualGatewayId = reader.ReadAsString();
                            break;
                        case "virtualinterfaceid":
                            VirtualInterfaceId = reader.ReadAsString();
                            break;
                        case "virtualinterfacename":
                            VirtualInterfaceName = reader.ReadAsString();
                            break;
                        case "virtualinterfacestate":
                            VirtualInterfaceState = reader.ReadAsString();
                            break;
                        case "virtualinterfacetype":
                            VirtualInterfaceType = reader.ReadAsString();
                            break;
                        case "vlan":
                            Vlan = reader.ReadAsInt32();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads tokens until an array end. Each object start becomes one RouteFilterPrefix, whose
        /// ReadJson consumes it up to its object end. An empty array adds nothing. Example:
        /// [{"cidr":"a"},{"cidr":"b"}] adds two prefixes and leaves the reader on the closing
        /// bracket.
        /// </summary>
        private void AddRouteFilterPrefixes(AlfaJsonReader reader)
        {
            while (reader.Read())
            {
                if (reader.IsArrayEnd)
                {
                    break;
                }

                if (reader.IsObjectStart)
                {
                    RouteFilterPrefix routeFilterPrefix = new RouteFilterPrefix();
                    routeFilterPrefix.ReadJson(reader);
                    _routeFilterPrefixes.Add(routeFilterPrefix);
                }
            }
        }

    }
    
    public class DescribeVirtualInterfacesData : DataGetterResponse
    {
        /// <summary>
        /// Fixed list instance; entries are added in place through VirtualInterfaces.
        /// </summary>
        private readonly List<VirtualInterface> _virtualInterfaces = new List<VirtualInterface>();
    
        public List<VirtualInterface> VirtualInterfaces => _virtualInterfaces;
    }
}
