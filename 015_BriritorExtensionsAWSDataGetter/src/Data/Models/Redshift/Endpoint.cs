/*
 * Reads a cluster endpoint's address and port. ReadXml stops at the end tag at its starting depth,
 * and ReadElement copies the trimmed address and parses the port as an Int32.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class Endpoint
    {
        public string Address { get; set; }
        public int? Port { get; set; }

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

            switch (reader.Name.ToLower())
            {
                case "address":
                    reader.Read();
                    Address = reader.Value.Trim();
                    return;
                case "port":
                    reader.Read();
                    // Current-culture parse. Non-numeric text throws FormatException and an
                    // out-of-range value throws OverflowException. Example: "5439" gives 5439.
                    Port = Convert.ToInt32(reader.Value.Trim());
                    return;
            }
        }
    }
}
