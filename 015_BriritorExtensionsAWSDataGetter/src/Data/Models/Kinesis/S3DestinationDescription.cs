/*
 * Models an S3 destination. It is used directly under a delivery stream destination and also
 * inside the Elasticsearch and Redshift destinations. ReadJson scans its JSON object and keeps
 * scalar settings as strings. It hands three nested objects (buffering hints, logging options,
 * encryption configuration) to fresh models that read up to their own closing braces. Members
 * whose properties are absent stay null.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class S3DestinationDescription
    {
        public string BucketARN { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_S3_DESTINATION_BUFFERING_HINTS")]
        public BufferingHints BufferingHints { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_S3_DESTINATION_CLOUDWATCH_LOGGING_OPTIONS")]
        public CloudWatchLoggingOptions CloudWatchLoggingOptions { get; set; }
        public string CompressionFormat { get; set; }
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_S3_DESTINATION_ENCRYPTION_CONFIGURATION")]
        public EncryptionConfiguration EncryptionConfiguration { get; set; }
        public string Prefix { get; set; }
        public string RoleARN { get; set; }

        /// <summary>
        /// Reading ends only at the object-end token at the depth recorded on entry, so nested
        /// closing braces, being deeper, are passed over. The lower-cased name picks the case, e.g.
        /// "BucketARN" becomes "bucketarn"; names not listed are ignored.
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
                        case "bucketarn":
                            {
                                this.BucketARN = reader.ReadAsString();
                                break;
                            }
                        case "bufferinghints":
                            {
                                // This is the general BufferingHints type, not the Elasticsearch
                                // one; a repeated property replaces the earlier instance.
                                this.BufferingHints = new BufferingHints();
                                this.BufferingHints.ReadJson(reader);
                                break;
                            }
                        case "cloudwatchloggingoptions":
                            {
                                this.CloudWatchLoggingOptions = new CloudWatchLoggingOptions();
                                this.CloudWatchLoggingOptions.ReadJson(reader);
                                break;
                            }
                        case "compressionformat":
                            {
                                this.CompressionFormat = reader.ReadAsString();
                                break;
                            }
                        case "encryptionconfiguration":
                            {
                                // The encryption model may itself hold a nested key configuration,
                                // which it reads before control returns here.
                                this.EncryptionConfiguration = new EncryptionConfiguration();
                                this.EncryptionConfiguration.ReadJson(reader);
                                break;
                            }
                        case "prefix":
                            {
                                this.Prefix = reader.ReadAsString();
                                break;
                            }
                        case "rolearn":
                            {
                                this.RoleARN = reader.ReadAsString();
                                break;
                            }

                    }
                }
            }
        }

    }

}
