/*
 * Models one delivery stream destination, in which each of three kinds of destination detail is
 * its own nested object. ReadJson scans the destination's JSON object. For each recognised detail
 * property it creates the matching model and lets that model read the nested object before the
 * scan resumes. Detail properties absent from the JSON stay null, so callers check each one before
 * use.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class DestinationDescription
    {
        public string DestinationId { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_ELASTICSEARCH_DESTINATION")]
        public ElasticsearchDestinationDescription ElasticsearchDestinationDescription { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_REDSHIFT_DESTINATION")]
        public RedshiftDestinationDescription RedshiftDestinationDescription { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_S3_DESTINATION")]
        public S3DestinationDescription S3DestinationDescription { get; set; }
        
        /// <summary>
        /// Stops at the object-end token at the depth recorded on entry; nested details close
        /// deeper and are consumed by their own ReadJson calls.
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
                        case "destinationid":
                            {
                                this.DestinationId = reader.ReadAsString();
                                break;
                            }
                        case "elasticsearchdestinationdescription":
                            {
                                // The child starts while the reader is still on the property name,
                                // so its loop steps onto the nested object itself; a repeated
                                // property replaces the earlier instance.
                                this.ElasticsearchDestinationDescription = new ElasticsearchDestinationDescription();
                                this.ElasticsearchDestinationDescription.ReadJson(reader);
                                break;
                            }
                        case "redshiftdestinationdescription":
                            {
                                this.RedshiftDestinationDescription = new RedshiftDestinationDescription();
                                this.RedshiftDestinationDescription.ReadJson(reader);
                                break;
                            }
                        case "s3destinationdescription":
                            {
                                this.S3DestinationDescription = new S3DestinationDescription();
                                this.S3DestinationDescription.ReadJson(reader);
                                break;
                            }
                    }
                }
            }
        }
    }

}
