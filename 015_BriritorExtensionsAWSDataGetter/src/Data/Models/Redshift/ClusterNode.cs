/*
 * Reads one cluster node's role and its private and public IP addresses. ReadXml walks to the end
 * tag at its starting depth, and ReadElement copies the trimmed text of each child it recognises,
 * ignoring case.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class ClusterNode
    {
        public string NodeRole { get; set; }
        public string PrivateIPAddress { get; set; }
        public string PublicIPAddress { get; set; }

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

            // Read moves onto the text node. The caller's next Read then reaches this child's end
            // tag, which is deeper than the starting depth and so does not stop the loop.
            switch (reader.Name.ToLowerInvariant())
            {
                case "noderole":
                    reader.Read();
                    NodeRole = reader.Value.Trim();
                    return;
                case "privateipaddress":
                    reader.Read();
                    PrivateIPAddress = reader.Value.Trim();
                    return;
                case "publicipaddress":
                    reader.Read();
                    PublicIPAddress = reader.Value.Trim();
                    return;
            }
        }
    }
}
