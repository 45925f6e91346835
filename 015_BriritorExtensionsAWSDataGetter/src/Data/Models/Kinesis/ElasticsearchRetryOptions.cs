/*
 * Holds the retry duration for an Elasticsearch destination, read from its JSON object; the value
 * is null if the property is absent.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class ElasticsearchRetryOptions
    {
        public int? DurationInSeconds { get; set; }

        /// <summary>
        /// Ends at the object-end token at the entry depth; the lower-cased name
        /// "durationinseconds" is the only one acted on.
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
                        case "durationinseconds":
                            {
                                this.DurationInSeconds = reader.ReadAsInt32();
                                break;
                            }
                    }
                }
            }
        }
    }

}
