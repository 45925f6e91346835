/*
 * Reads one cluster security group membership: the group name and its status. ReadXml stops at the
 * end tag matching its starting depth, and ReadElement takes the trimmed text of each recognised
 * child, ignoring case.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class ClusterSecurityGroupMembership
    {
        public string ClusterSecurityGroupName { get; set; }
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

            // The status name matches only directly here, because this reader owns the sub-tree
            // until its end tag.
            switch (reader.Name.ToLower())
            {
                case "clustersecuritygroupname":
                    reader.Read();
                    ClusterSecurityGroupName = reader.Value.Trim();
                    return;
                case "status":
                    reader.Read();
                    Status = reader.Value.Trim();
                    return;
            }
        }
    }
}
