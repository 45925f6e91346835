/*
 * Reads a cluster's cross-region snapshot copy settings. ReadXml stops at the end tag at its
 * starting depth, and ReadElement copies the destination region and grant name as trimmed text and
 * parses the retention period as a long.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class ClusterSnapshotCopyStatus
    {
        public string DestinationRegion { get; set; }
        public long? RetentionPeriod { get; set; }
        public string SnapshotCopyGrantName { get; set; }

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

            switch (reader.Name.ToLower())
            {
                case "destinationregion":
                    reader.Read();
                    DestinationRegion = reader.Value.Trim();
                    return;
                case "retentionperiod":
                    reader.Read();
                    // Convert.ToInt64 parses with the current culture. Non-integer text throws
                    // FormatException and a value out of range throws OverflowException, both
                    // leaving ReadXml. Example: " 7 " gives 7.
                    RetentionPeriod = Convert.ToInt64(reader.Value.Trim());
                    return;
                case "snapshotcopygrantname":
                    reader.Read();
                    SnapshotCopyGrantName = reader.Value.Trim();
                    return;
            }
        }
    }
}
