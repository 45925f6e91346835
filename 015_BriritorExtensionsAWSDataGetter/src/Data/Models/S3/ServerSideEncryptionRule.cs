using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// One default encryption rule of a bucket: the algorithm and, for KMS, the key applied to new
    /// objects, and whether a bucket key is used.
    /// </summary>
    public class ServerSideEncryptionRule
    {
        public string SSEAlgorithm { get; set; }
        public string KMSMasterKeyID { get; set; }
        public string BucketKeyEnabled { get; set; }

        /// <summary>
        /// Reads the rule from the element the reader stands on, until that element ends. Names
        /// are matched without regard to case.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == startDepth)
                {
                    return;
                }

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    switch (reader.Name.ToLower())
                    {
                        case "ssealgorithm":
                            SSEAlgorithm = reader.ReadElementContentAsString();
                            break;
                        case "kmsmasterkeyid":
                            KMSMasterKeyID = reader.ReadElementContentAsString();
                            break;
                        case "bucketkeyenabled":
                            BucketKeyEnabled = reader.ReadElementContentAsString();
                            break;
                    }
                }
            }
        }
    }
}
