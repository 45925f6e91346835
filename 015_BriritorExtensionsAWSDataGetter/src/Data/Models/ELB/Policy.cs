/*
 * Stores the trimmed text of one leaf element; a self-closing element leaves Value null, otherwise
 * the reader stops on the first inner node.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    public class Policy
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
