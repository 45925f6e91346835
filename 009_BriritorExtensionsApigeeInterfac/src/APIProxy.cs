/*
 * Describes one API proxy so the same object can be read from and written to XML, through the
 * XmlSerializer attributes, and JSON, through the Newtonsoft attributes. Name and Revision are XML
 * attributes on the APIProxy root element, and the other mapped members are child elements.
 * ConfigurationVersion nests its own attribute pair. The endpoint names in ProxyEndpoints and the
 * ProxyEndpoint objects in proxyEndPointDetails sit side by side, and only the names reach JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.ApigeeInterface
{

    [XmlRoot(ElementName = "APIProxy")]
    public class APIProxy
    {
        [JsonIgnore]
        public List<ProxyEndpoint> proxyEndPointDetails;
        /// <summary>
        /// The three lists start empty so callers can add to them at once; Basepaths and Policies
        /// stay null until they are assigned or read in.
        /// </summary>
        public APIProxy()
        {
            proxyEndPointDetails = new List<ProxyEndpoint>();
            ProxyEndpoints = new List<string>();
            proxies = new List<string>();
        }

        [JsonProperty("basepaths")]
        [XmlElement(ElementName = "basepaths")]
        public IList<string> Basepaths { get; set; }

        [XmlElement(ElementName = "configurationVersion")]
        public ConfigurationVersion ConfigurationVersion { get; set; }

        /// <summary>
        /// With no JsonProperty, Newtonsoft writes this member under the name CreatedAt, and on
        /// reading it also matches the key createdAt because its name matching is case-insensitive.
        /// </summary>
        [XmlElement(ElementName = "createdAt")]
        public string CreatedAt { get; set; }

        [XmlElement(ElementName = "createdBy")]
        public string CreatedBy { get; set; }

        [XmlElement(ElementName = "description")]
        [JsonProperty("description")]
        public string Description { get; set; }

        [XmlElement(ElementName = "displayName")]
        public string DisplayName { get; set; }

        [XmlElement(ElementName = "lastModifiedAt")]
        public string LastModifiedAt { get; set; }

        [XmlElement(ElementName = "lastModifiedBy")]
        public string LastModifiedBy { get; set; }

        [XmlElement(ElementName = "manifestVersion")]
        public string ManifestVersion { get; set; }

        [XmlElement(ElementName = "policies")]
        public IList<string> Policies { get; set; }

        [JsonProperty("proxies")]
        [XmlElement(ElementName = "proxies")]
        public IList<string> proxies { get; set; }

        /// <summary>
        /// The JSON key proxyEndpoints and the XML element ProxyEndpoints differ in case, so each
        /// format needs its own spelling.
        /// </summary>
        [JsonProperty("proxyEndpoints")]
        [XmlElement(ElementName = "ProxyEndpoints")]
        public IList<string> ProxyEndpoints { get; set; }

        [JsonProperty("revision")]
        [XmlAttribute(AttributeName = "revision")]
        public string Revision { get; set; }

        [JsonProperty("name")]
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// JsonIgnore keeps id and url out of JSON only; as public properties they are still
        /// written by XmlSerializer.
        /// </summary>
        [JsonIgnore]
        public int id { get; set; }

        [JsonIgnore]
        public string url { get; set; }

    }

}
