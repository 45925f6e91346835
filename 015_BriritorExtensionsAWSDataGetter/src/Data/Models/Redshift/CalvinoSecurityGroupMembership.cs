/*
 * Holds one security group membership of a Redshift cluster, read from XML: ReadXml walks the
 * child elements of the current element and ReadElement copies the trimmed text of each known one
 * into a field.
 */
using QuanoLix;
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class CalvinoSecurityGroupMembership
    {
        public string Status { get; set; }
        public string CalvinoSecurityGroupId { get; set; }


        #region Common methods

        public void ReadXml(XmlReader reader)
        {
            int parentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        if (reader.Depth == parentDepth)
                            return;
                        break;
                    case XmlNodeType.Element:
                        ReadElement(reader);
                        break;
                }
            }
        }
        private void ReadElement(XmlReader reader)
        {
            // A self-closing element has no text node to read, so it is skipped and its field
            // keeps its value.
            if (reader.IsEmptyElement)
                return;
            switch (reader.Name.ToLowerInvariant())
            {
                case "status":
                    reader.Read();
                    Status = reader.Value.Trim();
                    break;
                // Elements named vpcsecuritygroupid fill CalvinoSecurityGroupId; matching uses the
                // lowered element name.
                case "vpcsecuritygroupid":
                    reader.Read();
                    CalvinoSecurityGroupId = reader.Value.Trim();
                    break;
            }
        }
        #endregion
    }
}
