using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.S3
{
    /// <summary>
    /// Versioning state of a bucket; both values stay null for a bucket on which versioning was
    /// never set.
    /// </summary>
    public class BucketVersioning
    {
        public string Status { get; set; }
        public string MfaDelete { get; set; }

        /// <summary>
        /// Reads the state from the element the reader stands on, until that element ends. Names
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
                        case "status":
                            Status = reader.ReadElementContentAsString();
                            break;
                        case "mfadelete":
                            MfaDelete = reader.ReadElementContentAsString();
                            break;
                    }
                }
            }
        }
    }
}
