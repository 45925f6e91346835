/*
 * Gives gateway API records, each an id plus policy and published-portal id lists, the same names
 * under Json.NET and XmlSerializer.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    public class APIPropertySerializer
    {
        /// <summary>
        /// XmlElement on a list makes XmlSerializer write each entry as a repeated api element with
        /// no wrapping element.
        /// </summary>
        [JsonProperty(PropertyName = "api")]
        [XmlElement(ElementName = "api")]
        public List<PSGatewayAPI> Api { get; set; }
    }

    public class PSGatewayAPI
    {
        [JsonProperty(PropertyName = "policies")]
        [XmlElement(ElementName = "policies")]
        public List<string> Policies { get; set; }

        [JsonProperty(PropertyName = "publishedPortals")]
        [XmlElement(ElementName = "publishedPortals")]
        public List<string> PublishedPortals { get; set; }

        [JsonProperty(PropertyName = "id")]
        [XmlElement(ElementName = "id")]
        public string Id { get; set; }
    }
}
