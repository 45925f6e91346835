/*
 * Gives the JSON shape of developer apps. AppWrapper lists them under the key app, and each App
 * holds Credential entries whose apiProducts are read as full ApiProduct objects. App.apiProducts,
 * by contrast, keeps raw values. Attributes reuse the name and value Attribute class.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Briritor.Extensions.ApigeeInterface
{

    public class Credential
    {
        /// <summary>
        /// Each entry is deserialized into an ApiProduct, and only the keys present in the JSON are
        /// filled; every other member stays null.
        /// </summary>
        [JsonProperty("apiProducts")]
        public IList<ApiProduct> apiProducts { get; set; }

        [JsonProperty("attributes")]
        public IList<object> attributes { get; set; }

        [JsonProperty("consumerKey")]
        public string consumerKey { get; set; }

        [JsonProperty("consumerSecret")]
        public string consumerSecret { get; set; }

        /// <summary>
        /// expiresAt is a millisecond timestamp, so it is read as long.
        /// </summary>
        [JsonProperty("expiresAt")]
        public long expiresAt { get; set; }

        /// <summary>
        /// Unlike expiresAt, issuedAt is typed as object, so it keeps whatever JSON type arrives,
        /// number or string.
        /// </summary>
        [JsonProperty("issuedAt")]
        public object issuedAt { get; set; }

        [JsonProperty("scopes")]
        public IList<object> scopes { get; set; }

        /// <summary>
        /// The status is plain text and is not checked against any fixed set.
        /// </summary>
        [JsonProperty("status")]
        public string status { get; set; }
    }

    public class App
    {
        /// <summary>
        /// Kept as untyped values, unlike the typed apiProducts list in each Credential.
        /// </summary>
        [JsonProperty("apiProducts")]
        public IList<object> apiProducts { get; set; }

        [JsonProperty("appFamily")]
        public string appFamily { get; set; }

        [JsonProperty("appId")]
        public string appId { get; set; }

        [JsonProperty("attributes")]
        public IList<Attribute> attributes { get; set; }

        [JsonProperty("callbackUrl")]
        public string callbackUrl { get; set; }

        /// <summary>
        /// The timestamps are typed as object here, so they are not forced to long the way
        /// Credential.expiresAt is.
        /// </summary>
        [JsonProperty("createdAt")]
        public object createdAt { get; set; }

        [JsonProperty("createdBy")]
        public string createdBy { get; set; }

        /// <summary>
        /// Each credential lists the API products bound to that key, so one app can carry several
        /// credentials, each with its own products.
        /// </summary>
        [JsonProperty("credentials")]
        public IList<Credential> credentials { get; set; }

        [JsonProperty("developerId")]
        public string developerId { get; set; }

        [JsonProperty("lastModifiedAt")]
        public object lastModifiedAt { get; set; }

        [JsonProperty("lastModifiedBy")]
        public string lastModifiedBy { get; set; }

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("scopes")]
        public IList<object> scopes { get; set; }

        [JsonProperty("status")]
        public string status { get; set; }
    }

    public class AppWrapper
    {
        [JsonProperty("app")]
        public IList<App> app { get; set; }
    }
}
