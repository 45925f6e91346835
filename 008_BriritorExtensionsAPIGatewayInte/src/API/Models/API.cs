/*
 * Carries an API's title, version, description and list of URIs, with each property bound by
 * Json.NET to a lower-case JSON key.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    public class API
    {
        /// <summary>
        /// new API() binds here rather than to the all-optional overload, and every property stays
        /// null.
        /// </summary>
        public API() { }

        public API(string title = null, string version = null, string description = null, IList<string> uri = null)
        {
            Title = title;
            Version = version;
            Description = description;
            Uri = uri;
        }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "uri")]

        public IList<string> Uri { get; set; }
    }
}
