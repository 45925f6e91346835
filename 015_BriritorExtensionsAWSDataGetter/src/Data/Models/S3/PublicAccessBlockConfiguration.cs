using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// The four public access block settings of a bucket, kept as the text they were read as.
    /// </summary>
    public class PublicAccessBlockConfiguration
    {
        public string BlockPublicAcls { get; set; }
        public string IgnorePublicAcls { get; set; }
        public string BlockPublicPolicy { get; set; }
        public string RestrictPublicBuckets { get; set; }

        /// <summary>
        /// Reads the settings from the element the reader stands on, until that element ends.
        /// Names are matched without regard to case.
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
                        case "blockpublicacls":
                            BlockPublicAcls = reader.ReadElementContentAsString();
                            break;
                        case "ignorepublicacls":
                            IgnorePublicAcls = reader.ReadElementContentAsString();
                            break;
                        case "blockpublicpolicy":
                            BlockPublicPolicy = reader.ReadElementContentAsString();
                            break;
                        case "restrictpublicbuckets":
                            RestrictPublicBuckets = reader.ReadElementContentAsString();
                            break;
                    }
                }
            }
        }
    }
}
