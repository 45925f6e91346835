/*
 * Holds a shard's starting and ending hash keys as strings, read from their JSON object.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class HashKeyRange
    {
        public string EndingHashKey { get; set; }
        public string StartingHashKey { get; set; }

        /// <summary>
        /// Ends at the object-end token at the entry depth, and names are matched after
        /// lower-casing. The keys stay strings, so this code does no numeric parsing or range
        /// check, and a missing key leaves its property null.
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
                        case "endinghashkey":
                            {
                                this.EndingHashKey = reader.ReadAsString();
                                break;
                            }
                        case "startinghashkey":
                            {
                                this.StartingHashKey = reader.ReadAsString();
                                break;
                            }
                    }
                }
            }
        }
    }

}
