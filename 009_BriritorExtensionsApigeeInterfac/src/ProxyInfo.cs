using System.Collections.Generic;
using Newtonsoft.Json;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// An API proxy as the management API lists it (name and revision numbers), with the URL it
    /// was read from and the environments each revision is deployed to.
    /// </summary>
    public class ProxyInfo
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("revision")]
        public List<string> revision { get; set; } = new List<string>();
        [JsonIgnore]
        public string url { get; set; }
        [JsonIgnore]
        public List<RevisionInfo> revisionInfo { get; set; } = new List<RevisionInfo>();
    }
}
