/*
 * Defines two Newtonsoft.Json data shapes: API, which adds portal fields such as name, version,
 * id, dates, external key and schemes to the members it inherits from ConnectionInfo, and APIIcon,
 * a three-field op, path and value record. Each property marked with JsonProperty is read and
 * written under the key given in its attribute.
 */
using QuanoLix;
using System.Collections.Generic;
using Briritor.Extensions.Helpers;

using Newtonsoft.Json;
namespace Briritor.Extensions.APIPortalInterface
{
    public class API : ConnectionInfo
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "apiName")]
        public string ApiName { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "apiVersion")]
        public string ApiVersion { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "apiDescription")]
        public string ApiDescription { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "protected")]
        public bool IsProtected { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "lastModified")]
        public string LastModified { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "creationDate")]
        public string CreationDate { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "externalKey")]
        public string ExternalKey { get; set; }

        /// <summary>
        /// JsonIgnore takes precedence over the JsonProperty below it in Newtonsoft.Json, so Host
        /// is neither written nor read and the host key has no effect.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonProperty(PropertyName = "host")]
        public string Host { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "schemes")]
        public IList<string> Schemes { get; set; }

        /// <summary>
        /// Starts as AlfaReference.Empty rather than null; it has no JsonProperty attribute, so its
        /// JSON name follows the serializer settings.
        /// </summary>
        public AlfaReference AlfaRef { get; set; } = AlfaReference.Empty;
    }

    public class APIIcon
    {
        [Newtonsoft.Json.JsonProperty("op")]
        public string op { get; set; }

        [Newtonsoft.Json.JsonProperty("path")]
        public string path { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string value { get; set; }
    }
}
