/*
 * Gives the nested JSON of a stats reply: each environment holds dimensions, each dimension holds
 * metrics, and each metric holds its values as strings. Within this namespace the name Environment
 * means this class, not System.Environment.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Briritor.Extensions.ApigeeInterface
{
    public class Metric
    {
        [JsonProperty("name")]
        public string name { get; set; }
        /// <summary>
        /// The values are strings, so they must be parsed before they are summed or compared as
        /// numbers.
        /// </summary>
        [JsonProperty("values")]
        public IList<string> values { get; set; }
    }

    public class Dimension
    {
        [JsonProperty("metrics")]
        public IList<Metric> metrics { get; set; }
        [JsonProperty("name")]
        public string name { get; set; }
    }
    public class Environment
    {
        [JsonProperty("dimensions")]
        public IList<Dimension> dimensions { get; set; }
        [JsonProperty("name")]
        public string name { get; set; }
    }

    public class APIStatsWrapper
    {
        [JsonProperty("environments")]
        public IList<Environment> environments { get; set; }
        [JsonProperty("metaData")]
        public MetaData metaData { get; set; }
    }

}
