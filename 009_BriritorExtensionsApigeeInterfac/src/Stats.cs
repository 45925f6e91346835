/*
 * Mirrors the nested JSON of an Apigee statistics response. Environments hold metrics and
 * dimensions, each dimension holds its own metrics, and the metadata carries errors and notices.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    public class StatsMetric
    {
        [JsonProperty("name")]
        public string name { get; set; }

        /// <summary>
        /// Values stay a raw JArray, so callers read each element in whatever shape the response
        /// gives.
        /// </summary>
        [JsonProperty("values")]
        public JArray values { get; set; }
    }

    public class StatsDimension
    {
        [JsonProperty("metrics")]
        public IList<StatsMetric> metrics { get; set; }

        [JsonProperty("name")]
        public string name { get; set; }
    }

    public class StatsEnvironment
    {
        [JsonProperty("dimensions")]
        public IList<StatsDimension> dimensions { get; set; }

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("metrics")]
        public IList<StatsMetric> metrics { get; set; }
    }

    public class StatsMetaData
    {
        /// <summary>
        /// Errors are kept as plain objects because no fixed shape is given for them.
        /// </summary>
        [JsonProperty("errors")]
        public IList<object> errors { get; set; }

        [JsonProperty("notices")]
        public IList<string> notices { get; set; }
    }

    public class Stats
    {
        [JsonProperty("environments")]
        public IList<StatsEnvironment> environments { get; set; }

        [JsonProperty("metaData")]
        public StatsMetaData metaData { get; set; }
    }

}
