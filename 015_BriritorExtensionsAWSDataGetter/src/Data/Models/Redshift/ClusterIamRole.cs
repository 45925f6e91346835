/*
 * Reads one IAM role entry of a cluster. ReadXml walks forward to the end tag at its starting
 * depth, and ReadElement stores the trimmed text of applystatus or iamrolearn, matched
 * case-insensitively. Other elements are passed over, but their children are still checked by
 * name.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class ClusterIamRole
    {
        public string ApplyStatus { get; set; }
        public string IamRoleArn { get; set; }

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
            // An empty child element is skipped, leaving its property null.
            if (reader.IsEmptyElement)
            {
                return;
            }

            switch (reader.Name.ToLowerInvariant())
            {
                case "applystatus":
                    reader.Read();
                    ApplyStatus = reader.Value.Trim();
                    return;
                case "iamrolearn":
                    reader.Read();
                    IamRoleArn = reader.Value.Trim();
                    return;
            }
        }
    }
}
