/*
 * Parses a JSON file listing SQL servers into a ListOfServersResponse through one shared instance.
 * Unmarshall(string) reads the whole file, cleans the text with CleanInvalidXmlCharsEx and hands
 * the reader to nested methods for the root object, the "value" array, each server object and its
 * tags. Each method stops at the closing token at the depth it saw on entry, so properties inside
 * a server's nested objects are matched like top-level ones. Results go into the thread's
 * _response, which Unmarshall(string) sets before parsing starts. No next-page link is read.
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
    public class ListOfServersJsonUnmarshaller : AzureUnmarshaller<ListOfServersResponse>
    {
        #region Constructors
        /// <summary>
        /// One shared instance holds per-call state in _response, which is kept per thread so
        /// concurrent Unmarshall calls on it do not overwrite each other's results.
        /// </summary>
        private static readonly ListOfServersJsonUnmarshaller _instance = new ListOfServersJsonUnmarshaller();

        [ThreadStatic]
        private static ListOfServersResponse _response;
        /// <summary>
        /// Gets the singleton instance
        /// </summary>
        public static ListOfServersJsonUnmarshaller Instance
        {
            get
            {
                return _instance;
            }
        }

        private ListOfServersJsonUnmarshaller()
        {
        }
        #endregion

        #region Unmarshaller Methods
        public override ListOfServersResponse Unmarshall(string filePath)
        {
            // A fresh response for each call keeps servers parsed earlier on the same thread out
            // of this result.
            _response = new ListOfServersResponse();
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
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
            {
                // Only the "value" property, in any letter case, is acted on; every other token is
                // read through and ignored until the root object closes at the entry depth.
                if (reader.IsProperty && reader.Value.ToString().ToLowerInvariant() == "value")
                {
                    this.UnmarshallServers(reader);
                }
            }
        }
        private void UnmarshallServers(AlfaJsonReader reader)
        {
            int depth = reader.Depth;
            // Each object start met before the array end at the entry depth is treated as one
            // server.
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == depth))
            {
                if (reader.IsObjectStart) this.UnmarshallServer(reader);
            }
        }
        private void UnmarshallServer(AlfaJsonReader reader)
        {
            int depth = reader.Depth;
            Server server = new Server();

            // Unmatched properties are not skipped, so names inside nested objects are matched
            // too, e.g. "properties": {"version": "12.0"} sets Version to "12.0".
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
            {
                if (reader.IsProperty)
                {
                    // Lower-casing makes the match case-insensitive, so "fullyQualifiedDomainName"
                    // hits "fullyqualifieddomainname".
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "id":
                            server.Id = reader.ReadAsString();
                            // ResourceGroup comes from the Id through the base-class helper as
                            // soon as "id" is read, and tags read later copy it.
                            server.ResourceGroup = GetResourceGroupFromId(server.Id);
                            continue;
                        case "name":
                            server.Name = reader.ReadAsString();
                            continue;
                        case "type":
                            server.Type = reader.ReadAsString();
                            continue;
                        case "kind":
                            server.Kind = reader.ReadAsString();
                            continue;
                        case "fullyqualifieddomainname":
                            server.FullyQualifiedDomainName = reader.ReadAsString();
                            continue;
                        case "version":
                            server.Version = reader.ReadAsString();
                            continue;
                        case "administratorlogin":
                            server.AdministratorLogin = reader.ReadAsString();
                            continue;
                        case "administratorloginpassword":
                            server.AdministratorLoginPassword = reader.ReadAsString();
                            continue;
                        case "externaladministratorsid":
                            server.ExternalAdministratorSid = reader.ReadAsString();
                            continue;
                        case "externaladministratorlogin":
                            server.ExternalAdministratorLogin = reader.ReadAsString();
                            continue;
                        case "state":
                            server.State = reader.ReadAsString();
                            continue;
                        case "location":
                            server.Location = reader.ReadAsString();
                            continue;
                        case "tags":
                            this.UnmarshallTags(reader, server);
                            continue;
                    }
                }
            }
            // Added when the server's closing brace is reached, even if no property matched.
            _response.Servers.Add(server);
        }
        private void UnmarshallTags(AlfaJsonReader reader, Server server)
        {
            int depth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
            {
                if (reader.IsProperty)
                {
                    // Each tag property becomes one Tag typed "SqlServer", e.g. {"owner":"ops"}
                    // gives Key "owner" and Value "ops"; ResourceName and ResourceGroup are copied
                    // as they stand when "tags" is reached, so they stay unset unless "name" and
                    // "id" came first.
                    string tagKey = reader.Value.ToString();
                    var tag = new Tag();
                    tag.Key = tagKey;
                    tag.Value = reader.ReadAsString();
                    tag.ResourceName = server.Name;
                    tag.ResourceType = "SqlServer";
                    tag.ResourceGroup = server.ResourceGroup;

                    server.Tags.Add(tag);
                }
            }
        }
        #endregion
    }
}
