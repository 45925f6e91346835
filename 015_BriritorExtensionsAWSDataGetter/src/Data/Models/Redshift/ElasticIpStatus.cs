/*
 * Reads a cluster's elastic IP and its status. ReadXml walks to the end tag at its starting depth,
 * and ReadElement copies the trimmed text of the elasticip and status children, matching names
 * without regard to case.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class ElasticIpStatus
    {
        public string ElasticIp { get; set; }
        public string Status { get; set; }

        public void ReadXml(XmlReader reader)
        {
            int currentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ReadElement(reader);
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == currentDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        private void ReadElement(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            // Children with other names are skipped without moving the reader, so their contents
            // are still scanned by the loop.
            switch (reader.Name.ToLowerInvariant())
            {
                case "elasticip":
                    reader.Read();
                    ElasticIp = reader.Value.Trim();
                    return;
                case "status":
                    reader.Read();
                    Status = reader.Value.Trim();
                    return;
            }
        }
    }
}
