/*
 * Parses a JSON file listing DNS zones into a ListOfDnsZonesResponse through one shared instance.
 * Unmarshall(string) reads the whole file and passes the text through CleanInvalidXmlCharsEx. It
 * then walks the tokens with nested methods: the root object, then the "value" array, then each
 * zone object, then each zone's tags and name servers. Each method records the reader depth on
 * entry and loops until the closing token at that depth, so objects nested under unmatched
 * properties are walked too and their matching names are picked up. Zones and the next-page link
 * are written to the thread's _response, which Unmarshall(string) sets before any private method
 * runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using QuanoLix;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Newtonsoft.Json;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
    public class ListOfDnsZonesJsonUnmarshaller : AzureUnmarshaller<ListOfDnsZonesResponse>
    {
        #region Constructors
        /// <summary>
        /// One shared instance holds per-call state in _response, which is kept per thread so
        /// concurrent Unmarshall calls on it do not overwrite each other's results.
        /// </summary>
        private static readonly ListOfDnsZonesJsonUnmarshaller _instance = new ListOfDnsZonesJsonUnmarshaller();

        [ThreadStatic]
        private static ListOfDnsZonesResponse _response;
        /// <summary>
        /// Gets the singleton instance
        /// </summary>
        public static ListOfDnsZonesJsonUnmarshaller Instance
        {
            get
            {
                return _instance;
            }
        }

        private ListOfDnsZonesJsonUnmarshaller()
        {
        }
        #endregion

        #region Unmarshaller Methods
        public override ListOfDnsZonesResponse Unmarshall(string filePath)
        {
            // A fresh response for each call keeps zones parsed earlier on the same thread out of
            // this result.
            _response = new ListOfDnsZonesResponse();
            using (StringReader sr = new StringReader(File.ReadAllText(filePath).CleanInvalidXmlCharsEx()))
            using (AlfaJsonReader reader = new AlfaJsonReader(sr))
            {
                Unmarshall(reader);
            }
            return _response;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            int depth = reader.Depth;
            // Ends at the object end whose depth equals the depth seen before reading, which is
            // the root object's close, or when Read returns false at end of input.
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
            {
                if (reader.IsProperty)
                {
                    // Property names are lower-cased so matching ignores case, e.g. "nextLink" and
                    // "NextLink" both hit "nextlink"; other names fall through and the loop goes
                    // on reading into their values.
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "value":
                            this.UnmarshallDnsZones(reader);
                            continue;
                        case "nextlink":
                            // ReadAsString moves onto the value token, so the loop resumes after
                            // it; a JSON null leaves NextPageLink null.
                            _response.NextPageLink = reader.ReadAsString();
                            continue;
                    }
                }
            }
        }
        private void UnmarshallDnsZones(AlfaJsonReader reader)
        {
            int depth = reader.Depth;
            // Called while on the "value" property; the loop ends at the array end at that same
            // depth, and each object start in between is treated as one zone.
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == depth))
            {
                if (reader.IsObjectStart) UnmarshallDnsZone(reader);
            }
        }
        private void UnmarshallDnsZone(AlfaJsonReader reader)
        {
            int depth = reader.Depth;
            DnsZone dnsZone = new DnsZone();

            // Properties of nested objects are matched as well, so counts that sit inside a nested
            // object, e.g. "properties": {"numberOfRecordSets": 3}, still set NumberOfRecordSets
            // to 3.
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "name":
                            dnsZone.Name = reader.ReadAsString();
                            continue;
                        case "id":
                            dnsZone.Id = reader.ReadAsString();
                            // ResourceGroup is derived from the Id through the base-class helper
                            // as soon as "id" is read, and tags read later copy it.
                            dnsZone.ResourceGroup = GetResourceGroupFromId(dnsZone.Id);
                            continue;
                        case "type":
                            dnsZone.Type = reader.ReadAsString();
                            continue;
                        case "location":
                            dnsZone.Location = reader.ReadAsString();
                            continue;
                        case "tags":
                            this.UnmarshallTags(reader, dnsZone);
                            continue;
                        case "etag":
                            dnsZone.Etag = reader.ReadAsString();
                            continue;
                        case "maxnumberofrecordsets":
                            // Convert.ToInt64 turns a null string into 0 and throws
                            // FormatException on non-numeric text; "5000" becomes 5000.
                            dnsZone.MaxNumberOfRecordSets = Convert.ToInt64(reader.ReadAsString());
                            continue;
                        case "numberofrecordsets":
                            dnsZone.NumberOfRecordSets = Convert.ToInt64(reader.ReadAsString());
                            continue;
                        case "nameservers":
                            this.UnmarshallNameServers(reader, dnsZone);
                            continue;
                    }
                }
            }
            // The zone is added once its closing brace is reached, even if no property matched.
            _response.DnsZones.Add(dnsZone);
        }
        private void UnmarshallTags(AlfaJsonReader reader, DnsZone dnsZone)
        {
            int depth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
            {
                if (reader.IsProperty)
                {
                    // Each property of the tags object becomes one Tag, e.g. {"env":"prod"} gives
                    // Key "env" and Value "prod"; ResourceName and ResourceGroup copy the zone's
                    // values as they stand when "tags" is reached, so they are set only if "name"
                    // and "id" came earlier.
                    string tagKey = reader.Value.ToString();
                    var tag = new Tag();
                    tag.Key = tagKey;
                    tag.Value = reader.ReadAsString();
                    tag.ResourceName = dnsZone.Name;
                    tag.ResourceType = "DnsZone";
                    tag.ResourceGroup = dnsZone.ResourceGroup;

                    dnsZone.Tags.Add(tag);
                }
            }
        }
        private void UnmarshallNameServers(AlfaJsonReader reader, DnsZone dnsZone)
        {
            int depth = reader.Depth;

            reader.Read();
            // Reads the token after the "nameServers" property: a lone string becomes one
            // NameServer, kept even if empty, while any other non-array token, such as null, adds
            // nothing.
            if (!reader.IsArrayStart && reader.TokenType == JsonToken.String)
            {
                var nameServer = new NameServer { Value = reader.Value.ToString() };
                dnsZone.NameServers.Add(nameServer);
                return;
            }
            if (!reader.IsArrayStart) return;

            // Inside an array only string tokens are taken and empty ones are skipped, so ["ns1",
            // "", "ns2"] adds two entries; the loop stops at the array end at the entry depth.
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == depth))
            {
                if (reader.TokenType == JsonToken.String)
                {
                    string nameServerValue = reader.Value.ToString();
                    if (String.IsNullOrEmpty(nameServerValue)) continue;

                    var nestedNameServer = new NameServer { Value = nameServerValue };
                    dnsZone.NameServers.Add(nestedNameServer);
                }
            }
        }
        #endregion
    }
}
