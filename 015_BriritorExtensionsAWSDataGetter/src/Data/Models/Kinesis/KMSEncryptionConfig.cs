/*
 * Holds the key ARN of a KMS encryption setting, read from its JSON object; the ARN is null if the
 * property is absent.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class KMSEncryptionConfig
    {
        public string AWSKMSKeyARN { get; set; }

        /// <summary>
        /// Ends at the object-end token at the entry depth; "awskmskeyarn", after lower-casing, is
        /// the only name acted on.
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
                        case "awskmskeyarn":
                            {
                                this.AWSKMSKeyARN = reader.ReadAsString();
                                break;
                            }
                    }
                }
            }
        }
    }

}
