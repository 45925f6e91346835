/*
 * Reads a cluster's HSM status: the client certificate identifier, the configuration identifier
 * and the status text. ReadXml walks to the end tag at its starting depth, and ReadElement stores
 * the trimmed text of each recognised child, ignoring case.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class HsmStatus
    {
        public string HsmClientCertificateIdentifier { get; set; }
        public string HsmConfigurationIdentifier { get; set; }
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

            // Any other element name leaves all three properties untouched and lets the loop
            // continue into its children.
            switch (reader.Name.ToLowerInvariant())
            {
                case "hsmclientcertificateidentifier":
                    reader.Read();
                    HsmClientCertificateIdentifier = reader.Value.Trim();
                    return;
                case "hsmconfigurationidentifier":
                    reader.Read();
                    HsmConfigurationIdentifier = reader.Value.Trim();
                    return;
                case "status":
                    reader.Read();
                    Status = reader.Value.Trim();
                    return;
            }
        }
    }
}
