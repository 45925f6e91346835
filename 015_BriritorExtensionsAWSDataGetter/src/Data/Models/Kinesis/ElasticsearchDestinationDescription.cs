/*
 * Models an Elasticsearch destination of a delivery stream. ReadJson scans its JSON object and
 * stores scalar settings as strings. It passes four nested objects (buffering hints, logging
 * options, retry options and the S3 destination) to freshly created models, each of which reads up
 * to its own closing brace. The XmlElement names give each nested model a distinct element name,
 * separate from the names used for the same logging and S3 types under the Redshift destination.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class ElasticsearchDestinationDescription
    {
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_ELASTICSEARCH_DESTINATION_BUFFERING_HINTS")]
        public ElasticsearchBufferingHints BufferingHints { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_ELASTICSEARCH_DESTINATION_CLOUDWATCH_LOGGING_OPTIONS")]
        public CloudWatchLoggingOptions CloudWatchLoggingOptions { get; set; }
        public string DomainARN { get; set; }
        public string IndexName { get; set; }
        public string IndexRotationPeriod { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_ELASTICSEARCH_DESTINATION_RETRY_OPTIONS")]
        public ElasticsearchRetryOptions RetryOptions { get; set; }
        public string RoleARN { get; set; }
        public string S3BackupMode { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_ELASTICSEARCH_DESTINATION_S3_DESTINATION")]
        public S3DestinationDescription S3DestinationDescription { get; set; }
        public string TypeName { get; set; }

        /// <summary>
        /// The depth noted on entry marks this object's level, and the loop ends only at an
        /// object-end token at that level, so closing braces from the nested models, which sit
        /// deeper, never end it. Property names are lower-cased before matching, and names not
        /// listed do nothing.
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
                        case "bufferinghints":
                            {
                                // Each nested case replaces any earlier instance, so a repeated
                                // property keeps only the last occurrence's values.
                                this.BufferingHints = new ElasticsearchBufferingHints();
                                this.BufferingHints.ReadJson(reader);
                                break;
                            }
                        case "cloudwatchloggingoptions":
                            {
                                this.CloudWatchLoggingOptions = new CloudWatchLoggingOptions();
                                this.CloudWatchLoggingOptions.ReadJson(reader);
                                break;
                            }
                        case "domainarn":
                            {
                                // ARNs and the other identifiers are kept as read, with no checks
                                // in this code.
                                this.DomainARN = reader.ReadAsString();
                                break;
                            }
                        case "indexname":
                            {
                                this.IndexName = reader.ReadAsString();
                                break;
                            }
                        case "indexrotationperiod":
                            {
                                this.IndexRotationPeriod = reader.ReadAsString();
                                break;
                            }
                        case "retryoptions":
                            {
                                // Uses the Elasticsearch retry type; the Redshift destination
                                // reads the same property name into a separate type.
                                this.RetryOptions = new ElasticsearchRetryOptions();
                                this.RetryOptions.ReadJson(reader);
                                break;
                            }
                        case "rolearn":
                            {
                                this.RoleARN = reader.ReadAsString();
                                break;
                            }
                        case "s3backupmode":
                            {
                                this.S3BackupMode = reader.ReadAsString();
                                break;
                            }
                        case "s3destinationdescription":
                            {
                                // Reuses the same S3 model as a top-level S3 destination, so the
                                // same parsing rules apply here.
                                this.S3DestinationDescription = new S3DestinationDescription();
                                this.S3DestinationDescription.ReadJson(reader);
                                break;
                            }
                        case "typename":
                            {
                                this.TypeName = reader.ReadAsString();
                                break;
                            }
                    }
                }
            }
        }

    }

}
