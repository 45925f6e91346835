/*
 * Holds pending changes to a Redshift cluster, read from XML. ReadXml visits each node under the
 * element the reader sits on and passes child start tags to ReadElement, which steps onto the text
 * node, trims it and converts it for numeric and boolean fields. Reading ends at the closing tag
 * of the starting element, where the caller regains the reader.
 */
using QuanoLix;
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class PendingModifiedValues
    {
        public int? AutomatedSnapshotRetentionPeriod { get; set; }
        public string ClusterIdentifier { get; set; }
        public string ClusterType { get; set; }
        public string ClusterVersion { get; set; }
        public string MasterUserPassword { get; set; }
        public string NodeType { get; set; }
        public int? NumberOfNodes { get; set; }
        public bool? PubliclyAccessible { get; set; }

        /// <summary>
        /// The reader must be on the start tag of the wrapping element; its depth marks where the
        /// closing tag will be, and deeper end tags, such as those of each field, are passed over.
        /// </summary>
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
            if (reader.IsEmptyElement)
                return;
            switch (reader.Name.ToLowerInvariant())
            {
                case "automatedsnapshotretentionperiod":
                    // Read moves onto the element's text; for <AutomatedSnapshotRetentionPeriod> 7
                    // </AutomatedSnapshotRetentionPeriod> the trimmed "7" becomes 7, while text
                    // that is not an integer makes Convert.ToInt32 throw FormatException.
                    reader.Read();
                    AutomatedSnapshotRetentionPeriod = Convert.ToInt32(reader.Value.Trim());
                    break;
                case "clusteridentifier":
                    reader.Read();
                    ClusterIdentifier = reader.Value.Trim();
                    break;
                case "clustertype":
                    reader.Read();
                    ClusterType = reader.Value.Trim();
                    break;
                case "clusterversion":
                    reader.Read();
                    ClusterVersion = reader.Value.Trim();
                    break;
                case "masteruserpassword":
                    reader.Read();
                    MasterUserPassword = reader.Value.Trim();
                    break;
                case "nodetype":
                    reader.Read();
                    NodeType = reader.Value.Trim();
                    break;
                case "numberofnodes":
                    reader.Read();
                    NumberOfNodes = Convert.ToInt32(reader.Value.Trim());
                    break;
                // Convert.ToBoolean accepts "true" or "false" in any case, so "True" gives true;
                // any other text throws FormatException.
                case "publiclyaccessible":
                    reader.Read();
                    PubliclyAccessible = Convert.ToBoolean(reader.Value.Trim());
                    break;
            }
        }
    }
}
