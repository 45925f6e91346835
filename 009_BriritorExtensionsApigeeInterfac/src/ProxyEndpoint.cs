/*
 * Describes one proxy endpoint in both XML and JSON. The constructor gives it an empty Flows list
 * and a fresh HTTPProxyConnection, so neither is null after construction. Name is an XML
 * attribute, and Description and HTTPProxyConnection are XML child elements.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.ApigeeInterface
{

    [XmlRoot(ElementName = "ProxyEndpoint")]
    public class ProxyEndpoint
    {
        public ProxyEndpoint()
        {
            Flows = new List<Flow>();
            HTTPProxyConnection = new HTTPProxyConnection();
        }
        [XmlElement(ElementName = "Description")]
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>
        /// Flows has only a JSON name. connectionType and Type likewise carry only JSON names, and
        /// in XML they fall back to their property names.
        /// </summary>
        [JsonProperty("flows")]
        public List<Flow> Flows { get; set; }
        [XmlElement(ElementName = "HTTPProxyConnection")]
        [JsonProperty("connection")]
        public HTTPProxyConnection HTTPProxyConnection { get; set; }
        [XmlAttribute(AttributeName = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("connectionType")]
        public string connectionType { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// id is kept out of JSON but still reaches XML.
        /// </summary>
        [JsonIgnore]
        public int id { get; set; }

    }
}
