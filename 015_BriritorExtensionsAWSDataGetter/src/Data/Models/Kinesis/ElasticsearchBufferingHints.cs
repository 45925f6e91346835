/*
 * Holds the interval and size buffering hints of an Elasticsearch destination and reads both from
 * their JSON object; either one stays null when its property is absent.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class ElasticsearchBufferingHints
    {
        public int? IntervalInSeconds { get; set; }
        public int? SizeInMBs { get; set; }

        /// <summary>
        /// Reads until the object-end token at the entry depth. Matching uses the lower-cased name,
        /// so "IntervalInSeconds" maps to "intervalinseconds", and other names are ignored.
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
                        case "intervalinseconds":
                            {
                                this.IntervalInSeconds = reader.ReadAsInt32();
                                break;
                            }
                        case "sizeinmbs":
                            {
                                this.SizeInMBs = reader.ReadAsInt32();
                                break;
                            }
                    }
                }
            }
        }
    }

}
