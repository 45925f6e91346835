using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// An API proxy as the management API lists it (name and revision numbers), with the URL it
    /// was read from and the environments each revision is deployed to. In this namespace the
    /// configuration's network proxy (APIRepositoryConfig.Proxy) goes by the same name, so the
    /// class is the helpers' ProxyInfo as well; the members below are none of the configuration's.
    /// </summary>
    public class ProxyInfo : Helpers.ProxyInfo
    {
        [JsonProperty("name")]
        [XmlIgnore]
        public string name { get; set; }
        [JsonProperty("revision")]
        [XmlIgnore]
        public List<string> revision { get; set; } = new List<string>();
        [JsonIgnore]
        [XmlIgnore]
        public string url { get; set; }
        [JsonIgnore]
        [XmlIgnore]
        public List<RevisionInfo> revisionInfo { get; set; } = new List<RevisionInfo>();
    }
}
