/*
 * Models one Kinesis Firehose delivery stream and fills itself from a JSON token stream. ReadJson
 * walks the stream's object and matches property names without regard to case. It hands the
 * destinations array to AddDestinations, which builds one DestinationDescription per array element
 * and lets each element read its own nested object. ReadJson never sets DataConnectionName or
 * Region: Region comes only from the region constructor, and DataConnectionName only from callers.
 */
using QuanoLix;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class DeliveryStreamDescription
    {
        public string DataConnectionName { get; set; }
        public string Region { get; set; }
        public string CreateTimestamp { get; set; }
        public string DeliveryStreamARN { get; set; }
        public string DeliveryStreamName { get; set; }
        public string DeliveryStreamStatus { get; set; }
        /// <summary>
        /// Serialized as one repeated element per destination, with no wrapper element; the
        /// getter-only list starts empty and is never null.
        /// </summary>
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_DESTINATIONS")]
        public List<DestinationDescription> Destinations
        {
            get
            {
                return _destinations;
            }
        }
        /// <summary>
        /// Null when the JSON has no such property, so an absent value stays distinct from false.
        /// </summary>
        public bool? HasMoreDestinations { get; set; }
        public string LastUpdateTimestamp { get; set; }
        public string VersionId { get; set; }

        private List<DestinationDescription> _destinations
            = new List<DestinationDescription>();
        public DeliveryStreamDescription()
        {

        }

        public DeliveryStreamDescription(string region)
        {
            Region = region;
        }

        /// <summary>
        /// Reads until an object-end token appears at the depth the reader had on entry, so the
        /// closing braces of nested objects, which sit deeper, do not end the loop early. Names
        /// that match no case are ignored, and reaching the end of input also ends the loop.
        /// </summary>
        public void ReadJson(AlfaJsonReader reader)
        {
            int depth_of_object = reader.Depth;
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth_of_object))
            {
                if (reader.IsProperty)
                {
                    // Lower-casing makes the match case-insensitive: "DeliveryStreamARN" and
                    // "deliveryStreamArn" both hit "deliverystreamarn".
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "createtimestamp":
                            {
                                this.CreateTimestamp = reader.ReadAsString();
                                break;
                            }
                        case "deliverystreamarn":
                            {
                                this.DeliveryStreamARN = reader.ReadAsString();
                                break;
                            }
                        case "deliverystreamname":
                            {
                                this.DeliveryStreamName = reader.ReadAsString();
                                break;
                            }
                        case "deliverystreamstatus":
                            {
                                this.DeliveryStreamStatus = reader.ReadAsString();
                                break;
                            }
                        case "destinations":
                            {
                                // A repeated "destinations" array appends to the existing list
                                // rather than replacing it.
                                AddDestinations(reader);
                                break;
                            }
                        case "hasmoredestinations":
                            {
                                this.HasMoreDestinations = reader.ReadAsBoolean();
                                break;
                            }
                        case "lastupdatetimestamp":
                            {
                                this.LastUpdateTimestamp = reader.ReadAsString();
                                break;
                            }
                        case "versionid":
                            {
                                this.VersionId = reader.ReadAsString();
                                break;
                            }
                    }

                }

            }
        }

        /// <summary>
        /// Called while the reader is on the "destinations" property name, and runs until an
        /// array-end token at that recorded depth. Each object start creates a destination that
        /// reads up to its own matching end before the loop moves on. Tokens that are not object
        /// starts, such as nulls or scalars in the array, are skipped.
        /// </summary>
        private void AddDestinations(AlfaJsonReader reader)
        {
            int depth_of_object = reader.Depth;
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth_of_object))
            {
                if (reader.IsObjectStart)
                {
                    DestinationDescription destination
                        = new DestinationDescription();
                    destination.ReadJson(reader);
                    _destinations.Add(destination);
                }


            }
        }


    }

}
