/*
 * Models a gateway application with owner, package, plan, subscription and consumed-API data, and
 * reads its id from applicationID but writes it back out as id. Three properties are left out of
 * JSON entirely.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briritor.Extensions.APIGatewayInterface.Application.Models
{
    public class Application : ConnectionInfo
    {
        private string _id;

        /// <summary>
        /// Getter-only, so Json.NET writes _id under the key id but never fills it from input.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string idTT
        {
            get { return _id; }
        }

        /// <summary>
        /// Setter-only, so Json.NET fills _id from an incoming applicationID key and never writes
        /// this key; for example, {"applicationID":"a1"} serializes back as {"id":"a1"}.
        /// </summary>
        [JsonProperty(PropertyName = "applicationID")]
        public string id
        {
            set
            {
                _id = value;
            }
        }

        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string description { get; set; }

        [JsonProperty(PropertyName = "owner")]
        public string owner { get; set; }

        /// <summary>
        /// JsonIgnore overrides the JsonProperty name, so Json.NET neither reads nor writes this
        /// value, and the same holds for siteURLs and redirectUris.
        /// </summary>
        [JsonProperty(PropertyName = "accessTokens")]
        [JsonIgnore]
        public AccessTokens accessTokens { get; set; }

        [JsonProperty(PropertyName = "creationDate")]
        public string creationDate { get; set; }

        [JsonProperty(PropertyName = "siteURLs")]
        [JsonIgnore]
        public List<object> siteURLs { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string version { get; set; }

        [JsonProperty(PropertyName = "redirectUris")]
        [JsonIgnore]
        public List<string> redirectUris { get; set; }

        [JsonProperty(PropertyName = "packageName")]
        public string packageName { get; set; }

        [JsonProperty(PropertyName = "packageId")]
        public string packageId { get; set; }

        [JsonProperty(PropertyName = "planName")]
        public string planName { get; set; }

        [JsonProperty(PropertyName = "planId")]
        public string planId { get; set; }

        [JsonProperty(PropertyName = "subscription")]
        public bool subscription { get; set; }

        [JsonProperty(PropertyName = "consumingAPIs")]
        public IList<string> ConsumingAPIs { get; set; }
    }
}
