/*
 * Holds the trimmed text of one leaf element in Value; a self-closing element leaves Value null
 * and the reader where it was.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    public class Subnet
    {
        public string Value { get; set; }

        public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            reader.Read();
            Value = reader.Value.Trim();
        }
    }
}
