/*
 * Models a Redshift destination of a delivery stream. ReadJson scans its JSON object and reads
 * scalar settings as strings. For each of four nested objects (logging options, copy command,
 * retry options and the S3 destination) it creates a fresh model, which reads up to its own
 * closing brace before the scan continues. Properties absent from the JSON leave their members
 * null.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class RedshiftDestinationDescription
    {
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_REDSHIFT_DESTINATION_CLOUDWATCH_LOGGING_OPTIONS")]
        public CloudWatchLoggingOptions CloudWatchLoggingOptions { get; set; }
        public string ClusterJDBCURL { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_REDSHIFT_DESTINATION_COPY_COMMAND")]
        public CopyCommand CopyCommand { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_REDSHIFT_DESTINATION_RETRY_OPTIONS")]
        public RedshiftRetryOptions RetryOptions { get; set; }
        public string RoleARN { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_REDSHIFT_DESTINATION_S3_DESTINATION")]
        public S3DestinationDescription S3DestinationDescription { get; set; }
        public string Username { get; set; }

        /// <summary>
        /// The loop ends only at an object-end token at the depth recorded on entry; nested objects
        /// close deeper, so they cannot end it early. Names are lower-cased before matching, so
        /// "ClusterJDBCURL" and "clusterJdbcUrl" both hit "clusterjdbcurl".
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
                        case "cloudwatchloggingoptions":
                            {
                                this.CloudWatchLoggingOptions = new CloudWatchLoggingOptions();
                                this.CloudWatchLoggingOptions.ReadJson(reader);
                                break;
                            }
                        case "clusterjdbcurl":
                            {
                                this.ClusterJDBCURL = reader.ReadAsString();
                                break;
                            }
                        case "copycommand":
                            {
                                // A repeated nested property replaces the earlier instance, so
                                // only the last occurrence survives.
                                this.CopyCommand = new CopyCommand();
                                this.CopyCommand.ReadJson(reader);
                                break;
                            }
                        case "retryoptions":
                            {
                                // Uses the Redshift retry type, even though the Elasticsearch
                                // destination reads a property with the same name into a different
                                // type.
                                this.RetryOptions = new RedshiftRetryOptions();
                                this.RetryOptions.ReadJson(reader);
                                break;
                            }
                        case "rolearn":
                            {
                                this.RoleARN = reader.ReadAsString();
                                break;
                            }
                        case "s3destinationdescription":
                            {
                                this.S3DestinationDescription = new S3DestinationDescription();
                                this.S3DestinationDescription.ReadJson(reader);
                                break;
                            }
                        case "username":
                            {
                                this.Username = reader.ReadAsString();
                                break;
                            }
                    }
                }
            }
        }
    }

}
