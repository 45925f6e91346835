/*
 * Gives the JSON shape of a deployment listing. It nests from APIProxyDeployments through each
 * environment and its aPIProxy entries down to DRevision records, each with a state and a list of
 * servers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Briritor.Extensions.ApigeeInterface
{
    public class DRevision
    {
        [JsonProperty("name")]
        public string name { get; set; }
        /// <summary>
        /// The server entries are kept as raw values with no typed shape.
        /// </summary>
        [JsonProperty("server")]
        public IList<object> server { get; set; }
        [JsonProperty("state")]
        public string state { get; set; }
    }

    public class DAPIProxy
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("revision")]
        public IList<DRevision> revision { get; set; }
    }

    public class DEnvironment
    {
        /// <summary>
        /// The key must be spelled exactly aPIProxy to bind.
        /// </summary>
        [JsonProperty("aPIProxy")]
        public IList<DAPIProxy> aPIProxy { get; set; }
        [JsonProperty("name")]
        public string name { get; set; }
    }

    public class APIProxyDeployments
    {
        [JsonProperty("environment")]
        public IList<DEnvironment> environment { get; set; }
        [JsonProperty("name")]
        public string name { get; set; }
    }

}
