/*
 * Holds an S3 destination's encryption setting, read from JSON either as a nested KMS key
 * configuration object or as a string value; whichever one is absent stays null.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class EncryptionConfiguration
    {
        [XmlElement("AWS_KINESIS_DELIVERY_STREAM_ENCRYPTION_CONFIGURATION_KMS_ENCRYPTION_CONFIG")]
        public KMSEncryptionConfig KMSEncryptionConfig { get; set; }
        public string NoEncryptionConfig { get; set; }

        /// <summary>
        /// Reads until the object-end token at the entry depth. The nested key configuration reads
        /// its own object first, so its closing brace, one level deeper, does not stop this loop.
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
                        case "kmsencryptionconfig":
                            {
                                this.KMSEncryptionConfig = new KMSEncryptionConfig();
                                this.KMSEncryptionConfig.ReadJson(reader);
                                break;
                            }
                        case "noencryptionconfig":
                            {
                                this.NoEncryptionConfig = reader.ReadAsString();
                                break;
                            }
                    }
                }
            }
        }
    }
}
