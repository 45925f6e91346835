/*
 * Holds a shard's starting and ending sequence numbers as strings read from their JSON object.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class SequenceNumberRange
    {
        public string EndingSequenceNumber { get; set; }
        public string StartingSequenceNumber { get; set; }

        /// <summary>
        /// Ends at the object-end token at the entry depth, and names are matched after
        /// lower-casing. The numbers are kept as strings with no numeric parsing here, and an
        /// absent ending number leaves EndingSequenceNumber null.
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
                        case "endingsequencenumber":
                            {
                                this.EndingSequenceNumber = reader.ReadAsString();
                                break;
                            }
                        case "startingsequencenumber":
                            {
                                this.StartingSequenceNumber = reader.ReadAsString();
                                break;
                            }
                    }
                }
            }
        }
    }
}
