/*
 * Models one Kinesis data stream and fills itself from a JSON token stream. ReadJson scans the
 * stream's object and routes the shards and enhanced-monitoring arrays to AddShards and
 * AddEnhancedMonitoring. Those methods create one model per object in the array and let each model
 * read its own nested object. Tags is never filled here and is left out of XML, and
 * DataConnectionName and Region are never read from JSON; Region is set only by the region
 * constructor.
 */
using QuanoLix;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class StreamDescription
    {
        public string DataConnectionName { get; set; }
        public string Region { get; set; }
        /// <summary>
        /// Getter-only lists created with the object are never null; XmlElement writes each entry
        /// as a repeated element with no wrapper.
        /// </summary>
        [XmlElement("AWS_KINESIS_STREAM_ENHANCED_MONITORING")]
        public List<EnhancedMetrics> EnhancedMonitoring
        {
            get
            {
                return _enhancedMonitoring;
            }
        }
        public bool? HasMoreShards { get; set; }
        public int? RetentionPeriodHours { get; set; }
        [XmlElement("AWS_KINESIS_STREAM_SHARDS")]
        public List<Shard> Shards
        {
            get
            {
                return _shards;
            }
        }
        public string StreamARN { get; set; }
        public string StreamName { get; set; }
        public string StreamStatus { get; set; }
        /// <summary>
        /// Excluded from XML output, so tags held here do not appear under the stream element.
        /// </summary>
        [XmlIgnore]
        public List<Tag> Tags
        {
            get
            {
                return _tags;
            }
        }


        private List<EnhancedMetrics> _enhancedMonitoring
            = new List<EnhancedMetrics>();
        private List<Shard> _shards
            = new List<Shard>();
        private List<Tag> _tags
            = new List<Tag>();

        public StreamDescription()
        {

        }

        public StreamDescription(string region)
        {
            Region = region;
        }

        /// <summary>
        /// The loop stops at the object-end token at the depth recorded on entry, and nested shards
        /// and metrics close deeper. The lower-cased name picks the case, e.g.
        /// "RetentionPeriodHours" becomes "retentionperiodhours"; names not listed are ignored, and
        /// reaching the end of input also ends the loop.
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
                        case "enhancedmonitoring":
                            {
                                AddEnhancedMonitoring(reader);
                                break;
                            }
                        case "hasmoreshards":
                            {
                                this.HasMoreShards = reader.ReadAsBoolean();
                                break;
                            }
                        case "retentionperiodhours":
                            {
                                this.RetentionPeriodHours = reader.ReadAsInt32();
                                break;
                            }
                        case "shards":
                            {
                                // A repeated array property appends to the existing list rather
                                // than replacing it, and so does calling ReadJson twice on one
                                // instance.
                                AddShards(reader);
                                break;
                            }
                        case "streamarn":
                            {
                                this.StreamARN = reader.ReadAsString();
                                break;
                            }
                        case "streamname":
                            {
                                this.StreamName = reader.ReadAsString();
                                break;
                            }
                        case "streamstatus":
                            {
                                this.StreamStatus = reader.ReadAsString();
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Called with the reader on the "shards" property name, and runs until an array-end token
        /// at that depth. Each object start produces a Shard that reads through its own end, so the
        /// next Read moves to the following element. Elements that are not objects are skipped.
        /// </summary>
        private void AddShards(AlfaJsonReader reader)
        {
            int depth_of_object = reader.Depth;
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth_of_object))
            {
                if (reader.IsObjectStart)
                {
                    Shard shard
                        = new Shard();
                    shard.ReadJson(reader);
                    _shards.Add(shard);
                }
            }

        }
        /// <summary>
        /// Walks the array the same way as AddShards, producing one EnhancedMetrics per object
        /// element.
        /// </summary>
        private void AddEnhancedMonitoring(AlfaJsonReader reader)
        {
            int depth_of_object = reader.Depth;
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth_of_object))
            {
                if (reader.IsObjectStart)
                {
                    EnhancedMetrics enhancedMetrics
                        = new EnhancedMetrics();
                    enhancedMetrics.ReadJson(reader);
                    _enhancedMonitoring.Add(enhancedMetrics);
                }
            }

        }
    }

}
