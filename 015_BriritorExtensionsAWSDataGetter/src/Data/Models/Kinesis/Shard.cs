/*
 * Models one shard of a stream: its identifiers, parent links, hash key range and sequence number
 * range. ReadJson reads the shard's JSON object and assigns identifiers as strings. It creates the
 * two range models, each of which reads its own nested object before the scan continues.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class Shard
    {
        public string AdjacentParentShardId { get; set; }
        [XmlElement("AWS_KINESIS_STREAM_SHARD_HASHKEY_RANGE")]
        public HashKeyRange HashKeyRange { get; set; }
        public string ParentShardId { get; set; }
        [XmlElement("AWS_KINESIS_STREAM_SHARD_SEQUENCE_NUMBER_RANGE")]
        public SequenceNumberRange SequenceNumberRange { get; set; }
        public string ShardId { get; set; }

        /// <summary>
        /// StreamDescription.AddShards calls this with the reader on the shard's object start, and
        /// the loop ends at the object-end token at that depth. Parent IDs stay null when absent,
        /// and names are matched after lower-casing.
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
                        case "adjacentparentshardid":
                            {
                                this.AdjacentParentShardId = reader.ReadAsString();
                                break;
                            }
                        case "hashkeyrange":
                            {
                                // A repeated range property replaces the earlier instance.
                                this.HashKeyRange = new HashKeyRange();
                                this.HashKeyRange.ReadJson(reader);
                                break;
                            }
                        case "parentshardid":
                            {
                                this.ParentShardId = reader.ReadAsString();
                                break;
                            }
                        case "sequencenumberrange":
                            {
                                this.SequenceNumberRange = new SequenceNumberRange();
                                this.SequenceNumberRange.ReadJson(reader);
                                break;
                            }
                        case "shardid":
                            {
                                this.ShardId = reader.ReadAsString();
                                break;
                            }
                    }
                }
            }
        }

    }

}
