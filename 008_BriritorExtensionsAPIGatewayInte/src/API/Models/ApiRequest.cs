/*
 * Defines the JSON shapes, read and written with Newtonsoft.Json, for an import payload, a
 * document id reply and an API record. ImportData wraps one Data object. DocumentResponse carries
 * only an id. GatewayAPI bundles a RestAPI definition, an Endpoint list, version links, scopes and
 * portals. Each JsonProperty attribute fixes the JSON key, so a C# property can be renamed but its
 * key string cannot change without changing the JSON. Members with private setters are filled
 * either by Newtonsoft, because JsonProperty lets it use a non-public setter, or by the long
 * constructor.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.Helpers;
using QuanoLix;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    public  class ImportData
    {
        /// <summary>
        /// Building Data with target-typed new() means a fresh ImportData never starts with a null
        /// payload. If the JSON omits the "Data" key, Data keeps this empty instance after
        /// Newtonsoft has called this constructor.
        /// </summary>
        public ImportData()
        {
            Data = new();
        }

        [JsonProperty(PropertyName = "Data")]
        public Data Data { get; set; }
    }

    public class DocumentResponse
    {
        /// <summary>
        /// There is no JsonProperty here, so Newtonsoft matches the key by the property name
        /// itself; on read that match ignores case.
        /// </summary>
        public string id { get; set; }
    }

    public class Endpoint
    {
        /// <summary>
        /// Leaves every field null. Newtonsoft uses it when deserializing, and a plain new
        /// Endpoint() resolves to it rather than to the all-optional overload.
        /// </summary>
        public Endpoint()
        {

        }

        /// <summary>
        /// Every argument is optional, so callers name only what they know. For example, new
        /// Endpoint(alias: true) leaves OptimizationTechnique, Uri, PassSecurityHeaders and
        /// ConnectionTimeoutDuration null.
        /// </summary>
        public Endpoint(string optimizationTechnique = default,
            bool? passSecurityHeaders = default,
            string uri = default,
            int? connectionTimeoutDuration = default,
            bool? alias = default)
        {
            OptimizationTechnique = optimizationTechnique;
            PassSecurityHeaders = passSecurityHeaders;
            Uri = uri;
            ConnectionTimeoutDuration = connectionTimeoutDuration;
            Alias = alias;
        }

        [JsonProperty(PropertyName = "optimizationTechnique")]
        public string OptimizationTechnique { get; set; }

        [JsonProperty(PropertyName = "passSecurityHeaders")]
        public bool? PassSecurityHeaders { get; set; }

        [JsonProperty(PropertyName = "uri")]
        public string Uri { get; set; }

        /// <summary>
        /// Nullable, so a missing value stays null instead of turning into 0. This code fixes no
        /// unit for the value.
        /// </summary>
        [JsonProperty(PropertyName = "connectionTimeoutDuration")]
        public int? ConnectionTimeoutDuration { get; set; }
        
        [JsonProperty(PropertyName = "alias")]
        public bool? Alias { get; set; }
    }

    public class GatewayAPI : ConnectionInfo
    {
        /// <summary>
        /// JsonIgnore keeps this out of JSON in both directions. It starts as AlfaReference.Empty
        /// rather than null, and only code holding the object can change it.
        /// </summary>
        [JsonIgnore] public AlfaReference AlfaRef { get; set; } = AlfaReference.Empty;

        public GatewayAPI() { }

        /// <summary>
        /// Assigns every listed field. ApiGroups, BasePath, Host and Schemes are not parameters, so
        /// they stay null here. For the private-set members (NativeEndpoint, IsActive,
        /// RootFileName, the date, version and systemVersion fields), this constructor is the only
        /// way to set them from outside.
        /// </summary>
        public GatewayAPI(RestAPI apiDefinition = default,
            IList<Endpoint> nativeEndpoint = default,
            string apiName = default,
            string apiVersion = default,
            string apiDescription = default,
            string maturityState = default,
            bool? isActive = default,
            string type = default,
            string owner = default,
            IList<string> policies = default,
            string rootFileName = default,
            IList<Scope> scopes = default,
            IList<string> publishedPortals = default,
            string creationDate = default,
            string lastModified = default,
            string prevVersion = default,
            string nextVersion = default,
            int? systemVersion = default,
            string id = default,
            string oauth2ScopeName = default)
        {
            ApiDefinition = apiDefinition;
            NativeEndpoint = nativeEndpoint;
            ApiName = apiName;
            ApiVersion = apiVersion;
            ApiDescription = apiDescription;
            MaturityState = maturityState;
            IsActive = isActive;
            Type = type;
            Owner = owner;
            Policies = policies;
            RootFileName = rootFileName;
            Scopes = scopes;
            PublishedPortals = publishedPortals;
            CreationDate = creationDate;
            LastModified = lastModified;
            PrevVersion = prevVersion;
            NextVersion = nextVersion;
            SystemVersion = systemVersion;
            Id = id;
            Oauth2ScopeName = oauth2ScopeName;
        }

        [JsonProperty(PropertyName = "apiDefinition")]
        public RestAPI ApiDefinition { get; set; }

        /// <summary>
        /// Despite the private setter, Newtonsoft fills this from "nativeEndpoint" because the
        /// JsonProperty attribute lets it use the non-public setter.
        /// </summary>
        [JsonProperty(PropertyName = "nativeEndpoint")]
        public IList<Endpoint> NativeEndpoint { get; private set; }

        [JsonProperty(PropertyName = "apiName")]
        public string ApiName { get; set; }

        [JsonProperty(PropertyName = "apiVersion")]
        public string ApiVersion { get; set; }

        [JsonProperty(PropertyName = "apiDescription")]
        public string ApiDescription { get; set; }

        [JsonProperty(PropertyName = "maturityState")]
        public string MaturityState { get; set; }

        [JsonProperty(PropertyName = "isActive")]
        public bool? IsActive { get; private set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "owner")]
        public string Owner { get; set; }

        [JsonProperty(PropertyName = "policies")]
        public IList<string> Policies { get; set; }

        [JsonProperty(PropertyName = "apiGroups")]
        public IList<string> ApiGroups { get; set; }

        /// <summary>
        /// JsonIgnore takes precedence over the JsonProperty beside it, so this value is neither
        /// written nor read. Combined with the private setter, that leaves the constructor as its
        /// only source.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "rootFileName")]
        public string RootFileName { get; private set; }

        [JsonProperty(PropertyName = "scopes")]
        public IList<Scope> Scopes { get; set; }

        [JsonProperty(PropertyName = "publishedPortals")]
        public IList<string> PublishedPortals { get; set; }

        /// <summary>
        /// Kept as raw strings; nothing here parses a date or checks its format.
        /// </summary>
        [JsonProperty(PropertyName = "creationDate")]
        public string CreationDate { get; private set; }

        [JsonProperty(PropertyName = "lastModified")]
        public string LastModified { get; private set; }

        [JsonProperty(PropertyName = "prevVersion")]
        public string PrevVersion { get; private set; }

        [JsonProperty(PropertyName = "nextVersion")]
        public string NextVersion { get; private set; }

        [JsonProperty(PropertyName = "systemVersion")]
        public int? SystemVersion { get; private set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// JsonIgnore overrides the key named here, so the value lives only in memory and is set by
        /// the constructor or by direct assignment.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "oauth2ScopeName")]
        public string Oauth2ScopeName { get; set; }

        [JsonProperty(PropertyName = "basePath")]
        public string BasePath { get; set; }

        [JsonProperty(PropertyName = "host")]
        public string Host { get; set; }

        [JsonProperty(PropertyName = "schemes")]
        public IList<string> Schemes { get; set; }

    }
}
