/*
 * Describes one API operation for JSON exchange through Newtonsoft.Json: its name, path, HTTP
 * method, enabled flag, owning API and description, on top of the connection fields inherited from
 * ConnectionInfo. Its own id is read and written under "object_id". MethodType has no attribute,
 * so it travels under its C# name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briritor.Extensions.Helpers
{
    public class APIOperation : ConnectionInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        
        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "httpMethod")]
        public string HttpMethod { get; set; }

        public string MethodType { get; set; }

        [JsonProperty(PropertyName = "enabled")]
        public bool Enabled { get; set; }

        [JsonProperty(PropertyName = "api_id")]
        public string API_Id { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "object_id")]
        public string Opeartion_Id { get; set; }

        /// <summary>
        /// JsonIgnore keeps Consumes and Produces out of the JSON, both when reading and when
        /// writing.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "consumes")]
        public IList<string> Consumes { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "produces")]
        public IList<string> Produces { get; set; }

    }
}
