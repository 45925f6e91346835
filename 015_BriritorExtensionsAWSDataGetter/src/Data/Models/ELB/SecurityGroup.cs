/*
 * Keeps the trimmed text of one leaf element as Value; for a self-closing element Value stays null
 * and the reader does not move.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    public class SecurityGroup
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
