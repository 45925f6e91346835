/*
 * Reads a source security group's GroupName and OwnerAlias from the children of the element the
 * reader is on, stopping at that element's end tag. Each value is the trimmed text of its child;
 * other children and self-closing ones leave the properties unchanged.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    public class SourceSecurityGroup
    {
        public string GroupName { get; set; }

		public string OwnerAlias { get; set; }

        public void ReadXml(XmlReader reader)
        {
            var entryDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ReadElement(reader);
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == entryDepth)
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

            switch (reader.Name)
            {
                case "GroupName":
                    // Steps onto the text node inside GroupName. Its end tag, met next by ReadXml,
                    // is deeper than entryDepth and is passed over.
                    reader.Read();
                    GroupName = reader.Value.Trim();
                    break;

                case "OwnerAlias":
                    reader.Read();
                    OwnerAlias = reader.Value.Trim();
                    break;
            }

        }
    }
}
