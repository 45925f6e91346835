/*
 * Turns a JSON file that lists ExpressRoute circuits into a ListOfExpressRouteCircuitsResponse,
 * using one shared instance and a streaming QuanoLix.AlfaJsonReader. The public Unmarshall reads
 * and cleans the file text. A chain of private methods then walks the tokens. The top level finds
 * the circuit array and the next page link, and each circuit object becomes an ExpressRouteCircuit
 * whose SKU, authorizations, peerings, provider properties and tags are read by their own methods.
 * Those methods descend further into peering configuration, stats, route filters, rules and
 * communities. Each walker records the reader depth on entry and reads until the matching closing
 * token, and finished circuits are appended to a per-thread response that the public method
 * creates before reading starts.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Data.Models;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
    /// <summary>
    /// The private methods pass nothing back up to the response. Instead they write into the
    /// thread-static _response, so the single shared instance can serve several threads at once,
    /// each filling its own response.
    /// </summary>
    public class ListOfExpressRouteCircuitsJsonUnmarshaller : AzureUnmarshaller<ListOfExpressRouteCircuitsResponse>
    {
        /// <summary>
        /// A [ThreadStatic] field is not initialised on each thread, so _response is null on a
        /// thread until Unmarshall(string) sets it. The private methods that add circuits or set
        /// the next link dereference it, so they work only inside that call.
        /// </summary>
        [ThreadStatic]
        static ListOfExpressRouteCircuitsResponse _response;
        /// <summary>
        /// Created once when the type is initialised. The constructor is private, so Instance hands
        /// every caller this same object.
        /// </summary>
        private readonly static ListOfExpressRouteCircuitsJsonUnmarshaller _instance = new ListOfExpressRouteCircuitsJsonUnmarshaller();

        public static ListOfExpressRouteCircuitsJsonUnmarshaller Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Constructs a new instance of the ListOfExpressRouteCircuitsJsonUnmarshaller
        /// </summary>
        private ListOfExpressRouteCircuitsJsonUnmarshaller()
        {
        }

        /// <summary>
        /// Each call resets _response, which is kept per thread, so a call on the shared instance
        /// does not touch the result of another call.
        /// </summary>
        public override ListOfExpressRouteCircuitsResponse Unmarshall(string filePath)
        {
            // A new object per call means a response returned earlier on this thread is never
            // written to again by later calls.
            _response = new ListOfExpressRouteCircuitsResponse();

            // Read json content
            String jsonContent = System.IO.File.ReadAllText(filePath);
            // The parser is given the cleaned text, not the raw file text, so whatever
            // CleanInvalidXmlCharsEx removes or changes never reaches the reader.
            string jsonClean = QuanoLix.StringExtensions.CleanInvalidXmlCharsEx(jsonContent);

            // The nested using blocks dispose the JSON reader first and then the StringReader it
            // reads from, even when parsing throws.
            using (System.IO.TextReader stringReader = new System.IO.StringReader(jsonClean))
            {
                using (var reader = new QuanoLix.AlfaJsonReader(stringReader))
                {
                    // Called before any token has been read, so the depth the private overload
                    // records is the reader's starting depth.
                    Unmarshall(reader);
                }
            }
            return _response;
        }

        private void Unmarshall(QuanoLix.AlfaJsonReader reader)
        {
            // The loop stops at the first object end at this recorded depth, or when Read returns
            // false at the end of the input. Object ends deeper in the document keep it going.
            int initDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == initDepth))
            {  
                // Properties that match no case are not skipped together with their values. The
                // loop keeps reading into them token by token, so properties nested inside an
                // unmatched object are tested against these same cases.
                if (reader.IsProperty)
                {
                    // Names are compared after ToLowerInvariant, so nextLink, NextLink and
                    // NEXTLINK all reach the same case.
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "value": // array of items
                            // Returns with the reader on the array's closing token, so the loop's
                            // next Read carries on after the array.
                            UnmarshallExpressRouteCircuits(reader);
                            break;
                        case "nextlink":
                            // ReadAsString moves the reader onto the value, so the link text is
                            // consumed here rather than seen by the loop.
                            _response.NextPageLink = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void UnmarshallExpressRouteCircuits(QuanoLix.AlfaJsonReader reader)
        {
            // Entered with the reader on the array's property name. Only object starts produce
            // circuits, so other tokens in the array are read past, and an empty array adds
            // nothing.
            int initDepth = reader.Depth;

            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == initDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallExpressRouteCircuit(reader);                   
                }
            }
        }

        private void UnmarshallExpressRouteCircuit(QuanoLix.AlfaJsonReader reader)
        {
            int initDepth = reader.Depth;
            // The circuit is built even if no property matches, so every object start in the array
            // adds exactly one circuit, possibly with all fields at their defaults.
            ExpressRouteCircuit erc = new ExpressRouteCircuit();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == initDepth))
            {                
                if (reader.IsProperty)
                {
                    // Unmatched properties are read through, so fields nested in a wrapper object
                    // that has no case here are matched directly in this switch. Sub-objects that
                    // do have a case are consumed by their own methods, so their inner name, id or
                    // etag never overwrite the circuit's.
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "name":
                            erc.Name = reader.ReadAsString();
                            break;
                        case "id":
                            erc.Id = reader.ReadAsString();
                            // The resource group is derived from the id at the moment the id is
                            // read, so it is available to any property that follows.
                            erc.ResourceGroup = GetResourceGroupFromId(erc.Id);
                            break;
                        case "type":
                            erc.Type = reader.ReadAsString();
                            break;
                        case "location":
                            erc.Location = reader.ReadAsString();
                            break;
                        case "tags":
                            // Tags are stamped with the current Name and ResourceGroup. If "tags"
                            // comes before "name" or "id" in the JSON, the tags get whatever those
                            // fields held at that point.
                            erc.Tags = UnmarshallTags(reader, erc.Name, "ExpressRouteCircuit", erc.ResourceGroup);
                            break;
                        case "etag":
                            erc.Etag = reader.ReadAsString();
                            break;
                        case "sku":
                            UnmarshallSku(reader, erc);
                            break;
                        case "allowclassicoperations":
                            // Convert.ToBoolean accepts "true" or "false" in any letter case and
                            // gives false for null text. Any other text throws FormatException.
                            erc.AllowClassicOperations = Convert.ToBoolean(reader.ReadAsString());
                            break;
                        case "circuitprovisioningstate":
                            erc.CircuitProvisioningState = reader.ReadAsString();
                            break;
                        case "serviceproviderprovisioningstate":
                            erc.ServiceProviderProvisioningState = reader.ReadAsString();
                            break;
                        case "authorizations":
                            // Authorizations are appended to the circuit's existing collection, so
                            // a second "authorizations" array adds to the first instead of
                            // replacing it.
                            UnmarshallAuthorizations(reader, erc);
                            break;
                        case "peerings":
                            // Peerings are replaced by a fresh list. If the key appears twice, the
                            // later array wins, unlike authorizations.
                            erc.Peerings = UnmarshallPeerings(reader);
                            break;
                        case "servicekey":
                            erc.ServiceKey = reader.ReadAsString();
                            break;
                        case "serviceprovidernotes":
                            erc.ServiceProviderNotes = reader.ReadAsString();
                            break;
                        case "serviceproviderproperties":
                            UnmarshallServiceProviderProperties(reader, erc);
                            break;
                        case "provisioningstate":
                            erc.ProvisioningState = reader.ReadAsString();
                            break;
                        case "gatewaymanageretag":
                            erc.GatewayManagerEtag = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }

            // Added only after the circuit's closing token, so the response holds complete
            // circuits in document order.
            _response.ExpressRouteCircuits.Add(erc);
        }

        private void UnmarshallSku(QuanoLix.AlfaJsonReader reader, ExpressRouteCircuit erc)
        {
            // Entered on the "sku" property name. The SKU is assigned after the loop, so an empty
            // sku object still gives the circuit a non-null Sku with default fields.
            int initDepth = reader.Depth;
            ExpressRouteCircuitSku sku = new ExpressRouteCircuitSku();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == initDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "name":
                            sku.Name = reader.ReadAsString();
                            break;
                        case "tier":
                            sku.Tier = reader.ReadAsString();
                            break;
                        case "family":
                            sku.Family = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }
            erc.Sku = sku;
        }

        private void UnmarshallAuthorizations(QuanoLix.AlfaJsonReader reader, ExpressRouteCircuit erc)
        {
            int initDepth = reader.Depth;

            // Each object start in the array becomes one authorization. The loop ends at the array
            // end at the depth of the "authorizations" property.
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == initDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallAuthorization(reader, erc);
                }
            }
        }

        private void UnmarshallAuthorization(QuanoLix.AlfaJsonReader reader, ExpressRouteCircuit erc)
        {
            int initDepth = reader.Depth;

            // Created before reading, so an authorization object with no known properties is still
            // added, with every field at its default.
            ExpressRouteCircuitAuthorization erca = new ExpressRouteCircuitAuthorization();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == initDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "authorizationkey":
                            erca.AuthorizationKey = reader.ReadAsString();
                            break;
                        case "authorizationusestatus":
                            erca.AuthorizationUseStatus = reader.ReadAsString();
                            break;
                        case "provisioningstate":
                            erca.ProvisioningState = reader.ReadAsString();
                            break;
                        case "name":
                            erca.Name = reader.ReadAsString();
                            break;
                        case "etag":
                            erca.Etag = reader.ReadAsString();
                            break;
                        case "id":
                            erca.Id = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }

            erc.Authorizations.Add(erca);
        }

        private List<ExpressRouteCircuitPeering> UnmarshallPeerings(QuanoLix.AlfaJsonReader reader)
        {
            int initDepth = reader.Depth;
            // An empty array returns an empty list, not null.
            List<ExpressRouteCircuitPeering> peerings = new List<ExpressRouteCircuitPeering>();

            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == initDepth))
            {
                if (reader.IsObjectStart)
                {
                    ExpressRouteCircuitPeering peering = UnmarshallPeering(reader);
                    peerings.Add(peering);
                }
            }

            return peerings;
        }

        private ExpressRouteCircuitPeering UnmarshallPeering(QuanoLix.AlfaJsonReader reader)
        {
            int initDepth = reader.Depth;

            // Unmatched properties are read through here as well, so fields nested in a wrapper
            // object with no case are matched in this switch alongside the top-level ones.
            ExpressRouteCircuitPeering peering = new ExpressRouteCircuitPeering();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == initDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "name":
                            peering.Name = reader.ReadAsString();
                            break;
                        case "etag":
                            peering.Etag = reader.ReadAsString();
                            break;
                        case "id":
                            peering.Id = reader.ReadAsString();
                            break;
                        case "peeringtype":
                            peering.PeeringType = reader.ReadAsString();
                            break;
                        case "state":
                            peering.State = reader.ReadAsString();
                            break;
                        case "azureasn":
                            // Convert.ToInt32 turns text such as "65515" into 65515 and null text
                            // into 0. Non-numeric text throws FormatException, and values outside
                            // the Int32 range throw OverflowException.
                            peering.AzureASN = Convert.ToInt32(reader.ReadAsString());
                            break;
                        case "peerasn":
                            peering.PeerASN = Convert.ToInt32(reader.ReadAsString());
                            break;
                        case "primarypeeraddressprefix":
                            peering.PrimaryPeerAddressPrefix = reader.ReadAsString();
                            break;
                        case "secondarypeeraddressprefix":
                            peering.SecondaryPeerAddressPrefix = reader.ReadAsString();
                            break;
                        case "primaryazureport":
                            peering.PrimaryAzurePort = reader.ReadAsString();
                            break;
                        case "secondaryazureport":
                            peering.SecondaryAzurePort = reader.ReadAsString();
                            break;
                        case "sharedkey":
                            peering.SharedKey = reader.ReadAsString();
                            break;
                        case "vlanid":
                            // Same conversion as the ASN fields, so "100" becomes 100, a missing
                            // value becomes 0, and bad text aborts the whole file with an
                            // exception.
                            peering.VlanId = Convert.ToInt32(reader.ReadAsString());
                            break;
                        case "microsoftpeeringconfig":
                            // The config object is built and assigned inside the called method,
                            // replacing any earlier one on this peering.
                            UnmarshallMicrosoftPeeringConfig(reader, peering);
                            break;
                        case "stats":
                            // The stats object is assigned to the peering inside the called
                            // method.
                            UnmarshallStats(reader, peering);
                            break;
                        case "provisioningstate":
                            peering.ProvisioningState = reader.ReadAsString();
                            break;
                        case "gatewaymanageretag":
                            peering.GatewayManagerEtag = reader.ReadAsString();
                            break;
                        case "lastmodifiedby":
                            peering.LastModifiedBy = reader.ReadAsString();
                            break;
                        case "routefilter":
                            // The route filter and its rules are read and assigned to the peering
                            // inside the called method.
                            UnmarshallRouteFilter(reader, peering);
                            break;
                        default:
                            break;
                    }
                }
            }

            return peering;
        }

        private void UnmarshallMicrosoftPeeringConfig(QuanoLix.AlfaJsonReader reader, ExpressRouteCircuitPeering peering)
        {
            int initDepth = reader.Depth;
            // Assigned after the loop, so an empty config object still gives the peering a
            // non-null MicrosoftPeeringConfig.
            ExpressRouteCircuitPeeringConfig config = new ExpressRouteCircuitPeeringConfig();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == initDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "advertisedpublicprefixes":
                            UnmarshallAdvertisedPublicPrefixes(reader, config);
                            break;
                        case "advertisedpublicprefixesstate":
                            config.AdvertisedPublicPrefixesState = reader.ReadAsString();
                            break;
                        case "customerasn":
                            // Null text gives 0 and non-numeric text throws, as with the other
                            // Int32 fields.
                            config.CustomerASN = Convert.ToInt32(reader.ReadAsString());
                            break;
                        case "routingregistryname":
                            config.RoutingRegistryName = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }

            peering.MicrosoftPeeringConfig = config;
        }

        private void UnmarshallAdvertisedPublicPrefixes(QuanoLix.AlfaJsonReader reader, ExpressRouteCircuitPeeringConfig peeringConfig)
        {
            // The depth is taken on the property name, and that depth is the one at which the
            // array's closing token must appear to end the loop.
            int initDepth = reader.Depth;

            // Moves from the property name onto its value.
            reader.Read();
            // A JSON null leaves the config's prefix collection untouched.
            if (reader.TokenType == JsonToken.Null)
                return;
            AdvertisedPublicPrefix prefix;
            // Any token that is not a string also takes the loop branch. A null value returns
            // above without adding a prefix.
            if (reader.IsArrayStart || reader.TokenType != JsonToken.String)
            {
                while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == initDepth))
                {
                    // Only non-empty strings are kept. For example, ["a", "", "b"] adds two
                    // prefixes, "a" and "b".
                    if (reader.TokenType == JsonToken.String && !String.IsNullOrEmpty(reader.Value.ToString()))
                    {
                        prefix = new AdvertisedPublicPrefix() { Value = reader.Value.ToString() };
                        peeringConfig.AdvertisedPublicPrefixes.Add(prefix);
                    }
                }
            }
            else
            {
                // A single string value becomes one prefix as it stands, with no emptiness check,
                // so "" still adds a prefix.
                prefix = new AdvertisedPublicPrefix() { Value = reader.Value.ToString() };
                peeringConfig.AdvertisedPublicPrefixes.Add(prefix);
            }
        }

        private void UnmarshallStats(QuanoLix.AlfaJsonReader reader, ExpressRouteCircuitPeering peering)
        {
            int initDepth = reader.Depth;
            // Counters are parsed as Int64, so a byte count such as 5000000000, which exceeds
            // Int32.MaxValue, fits. Null text gives 0.
            ExpressRouteCircuitStats stats = new ExpressRouteCircuitStats();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == initDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "primarybytesin":
                            stats.PrimarybytesIn = Convert.ToInt64(reader.ReadAsString());
                            break;
                        case "primarybytesout":
                            stats.PrimarybytesOut = Convert.ToInt64(reader.ReadAsString());
                            break;
                        case "secondarybytesin":
                            stats.SecondarybytesIn = Convert.ToInt64(reader.ReadAsString());
                            break;
                        case "secondarybytesout":
                            stats.SecondarybytesOut = Convert.ToInt64(reader.ReadAsString());
                            break;
                        default:
                            break;
                    }
                }
            }

            // Assigned after the loop, so an empty stats object still yields a non-null Stats with
            // zero counters.
            peering.Stats = stats;
        }

        private void UnmarshallRouteFilter(QuanoLix.AlfaJsonReader reader, ExpressRouteCircuitPeering ercPeering)
        {
            int initDepth = reader.Depth;
            RouteFilter rf = new RouteFilter();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == initDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        // Rules are appended to the route filter's Rules collection by the called
                        // methods.
                        case "rules":  // list
                            UnmarshallRules(reader, rf);
                            break;
                        case "name":
                            rf.Name = reader.ReadAsString();
                            break;
                        case "type":
                            rf.Type = reader.ReadAsString();
                            break;
                        case "location":
                            rf.Location = reader.ReadAsString();
                            break;
                        case "etag":
                            rf.Etag = reader.ReadAsString();
                            break;
                        case "id":
                            rf.Id = reader.ReadAsString();
                            break;
                        case "tags":
                            // Route filter tags carry the filter's current Name and an empty
                            // resource group. Name is set only if "name" came before "tags" in the
                            // JSON.
                            rf.Tags = UnmarshallTags(reader, rf.Name, "RouteFilter", String.Empty);
                            break;
                        case "provisioningstate":
                            rf.ProvisioningState = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }
            // Assigned even when the object was empty, so the peering then holds a route filter
            // with default fields.
            ercPeering.RouteFilter = rf;
        }

        private void UnmarshallRules(QuanoLix.AlfaJsonReader reader, RouteFilter rf)
        {
            int initDepth = reader.Depth;

            // Each object start in the rules array becomes one rule. Other tokens are read past.
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == initDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallRule(reader, rf);
                }
            }
        }

        private void UnmarshallRule(QuanoLix.AlfaJsonReader reader, RouteFilter rf)
        {
            int initDepth = reader.Depth;
            // Built before reading, so every rule object adds one rule, even with no known
            // properties.
            RouteFilterRule rule = new RouteFilterRule();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == initDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "access":
                            rule.Access = reader.ReadAsString();
                            break;
                        case "routefilterruletype":
                            rule.RouteFilterRuleType = reader.ReadAsString();
                            break;
                        case "communities":
                            // Communities use the same token rules as the advertised prefixes:
                            // null adds nothing, an array adds its non-empty strings, and a lone
                            // string adds one entry.
                            UnmarshallCommunities(reader, rule);
                            break;
                        case "provisioningstate":
                            rule.ProvisioningState = reader.ReadAsString();
                            break;
                        case "name":
                            rule.Name = reader.ReadAsString();
                            break;
                        case "location":
                            rule.Location = reader.ReadAsString();
                            break;
                        case "etag":
                            rule.Etag = reader.ReadAsString();
                            break;
                        case "tags":
                            // Rule tags carry the rule's current Name and an empty resource group,
                            // like route filter tags.
                            rule.Tags = UnmarshallTags(reader, rule.Name, "RouteFilterRule", String.Empty);
                            break;
                        case "id":
                            rule.Id = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }
            // Appended after the rule's closing token, so rules keep their document order.
            rf.Rules.Add(rule);   
        }

        private void UnmarshallCommunities(QuanoLix.AlfaJsonReader reader, RouteFilterRule rule)
        {
            int initDepth = reader.Depth;

            // Moves from the "communities" property name onto its value, as in
            // UnmarshallAdvertisedPublicPrefixes.
            reader.Read();
            if (reader.TokenType == JsonToken.Null)
                return;
            Community community;
            if (reader.IsArrayStart || reader.TokenType != JsonToken.String)
            {
                while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == initDepth))
                {
                    // For example, ["x", "", "y"] adds the two communities "x" and "y".
                    if (reader.TokenType == JsonToken.String && !String.IsNullOrEmpty(reader.Value.ToString()))
                    {
                        community = new Community() { Value = reader.Value.ToString() };
                        rule.Communities.Add(community);
                    }
                }
            }
            else
            {
                // A lone string is added as it stands, including an empty one.
                community = new Community() { Value = reader.Value.ToString() };
                rule.Communities.Add(community);
            }
        }

        private void UnmarshallServiceProviderProperties(QuanoLix.AlfaJsonReader reader, ExpressRouteCircuit erc)
        {
            int initDepth = reader.Depth;
            // Assigned after the loop, so an empty object still yields non-null
            // ServiceProviderProperties.
            ExpressRouteCircuitServiceProviderProperties prop = new ExpressRouteCircuitServiceProviderProperties();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == initDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "serviceprovidername":
                            prop.ServiceProviderName = reader.ReadAsString();
                            break;
                        case "peeringlocation":
                            prop.PeeringLocation = reader.ReadAsString();
                            break;
                        case "bandwidthinmbps":
                            // Text such as "200" becomes 200. Null text gives 0, and non-numeric
                            // text throws FormatException.
                            prop.BandwidthInMbps = Convert.ToInt32(reader.ReadAsString());
                            break;
                        default:
                            break;
                    }
                }
            }
            erc.ServiceProviderProperties = prop;
        }

        private List<Tag> UnmarshallTags(QuanoLix.AlfaJsonReader reader, string resourceId, string resourceType, string resourceGroup)
        {
            int initDepth = reader.Depth;

            // An empty tags object returns an empty list, not null.
            List<Tag> tags = new List<Tag>();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == initDepth))
            {
                if (reader.IsProperty)
                {
                    // The key keeps its original letter case. Only the switch cases elsewhere
                    // compare names in lower case.
                    string key = reader.Value.ToString();
                    // Each property makes its own Tag, so a repeated key in the JSON yields two
                    // tags with the same Key.
                    Tag t = new Tag();
                    t.Key = key;
                    t.Value = reader.ReadAsString();
                    // ResourceName receives the resourceId argument, which every caller in this
                    // class passes the owner's current Name.
                    t.ResourceName = resourceId;
                    t.ResourceType = resourceType;
                    t.ResourceGroup = resourceGroup;
                    tags.Add(t);
                }
            }
            return tags;
        }
        
    }
}
