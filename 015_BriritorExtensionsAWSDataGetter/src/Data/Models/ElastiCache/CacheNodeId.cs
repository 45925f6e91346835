/*
 * Keeps the trimmed text of one CacheNodeId element; a self-closing one leaves Value null and the
 * reader unmoved.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache
{
    public class CacheNodeId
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
