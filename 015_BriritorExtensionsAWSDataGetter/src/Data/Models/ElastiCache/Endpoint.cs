/*
 * Reads a cache endpoint's address and port from an XmlReader and stops at the endpoint's own end
 * tag; other child elements are stepped into but not stored.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache
{
    public class Endpoint
    {
        public void ReadXml(XmlReader reader)
        {
            int outerDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ReadElement(reader);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == outerDepth)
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
                return;


            // Names match case-sensitively, so only Address and Port are taken; an empty child is
            // skipped earlier and its property keeps its value.
            switch (reader.Name)
            {
                case "Address":
                    reader.Read();
                    Address = reader.Value.Trim();
                    break;
                case "Port":
                    reader.Read();
                    // Trimmed text such as ' 6379 ' becomes 6379. Text that is not a whole number
                    // throws FormatException, and a value beyond the int range throws
                    // OverflowException.
                    Port = Convert.ToInt32(reader.Value.Trim());
                    break;
                default:
                    return;
            }
        }


        public string Address { get; set; }
        public int? Port { get; set; }
    }
}
