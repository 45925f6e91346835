/*
 * Holds one enhanced-monitoring entry of a stream as a list of shard-level metric names. ReadJson
 * finds the metrics array, and AddShardLevelMetrics wraps each non-empty string in it as a
 * ShardLevelMetric. The XML output then gets one repeated element per metric.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class EnhancedMetrics
    {
        [XmlElement("AWS_KINESIS_STREAM_ENHANCED_MONITORING_SHARD_LEVEL_METRICS")]
        public List<ShardLevelMetric> ShardLevelMetrics
        {
            get
            {
                return _shardLevelMetrics;
            }
        }

        private List<ShardLevelMetric> _shardLevelMetrics
            = new List<ShardLevelMetric>();

        /// <summary>
        /// Ends at the object-end token at the entry depth; only the "shardlevelmetrics" property
        /// is acted on, and a repeated array appends to the list.
        /// </summary>
        public void ReadJson(AlfaJsonReader reader)
        {
            int depth_of_object = reader.Depth;
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth_of_object))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "shardlevelmetrics":
                            {
                                AddShardLevelMetrics(reader);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Reads up to the array-end token at the depth of the property name. Non-string tokens and
        /// empty strings are skipped, so ["A", "", null] yields one metric.
        /// </summary>
        private void AddShardLevelMetrics(AlfaJsonReader reader)
        {
            int depth_of_object = reader.Depth;
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth_of_object))
            {

                if (reader.TokenType == Newtonsoft.Json.JsonToken.String)
                {
                    string metricValue = reader.Value.ToString();
                    if (!string.IsNullOrEmpty(metricValue))
                    {
                        ShardLevelMetric shardLevelMetric = new ShardLevelMetric();
                        shardLevelMetric.Value = metricValue;
                        _shardLevelMetrics.Add(shardLevelMetric);
                    }

                }


            }

        }


    }

}
