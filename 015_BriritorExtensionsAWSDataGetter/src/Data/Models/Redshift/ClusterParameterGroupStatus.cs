/*
 * Reads one parameter group's status for a cluster, including its list of per-parameter statuses.
 * ReadXml walks forward to the end tag at its starting depth and hands each start element to
 * ReadElement. The clusterparameterstatuslist case creates a new list, and
 * AddClusterParameterStatusList fills it from member children, each read by
 * ClusterParameterStatus.ReadXml. Until that element is read the list stays null, and
 * XmlSerializer then writes no status elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class ClusterParameterGroupStatus
    {
        [XmlElement("AWS_REDSHIFT_CLUSTER_PARAMETER_STATUS_LIST")]
        public List<ClusterParameterStatus> ClusterParameterStatusList { get { return _clusterParameterStatusList; } }
        public string ParameterApplyStatus { get; set; }
        public string ParameterGroupName { get; set; }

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

            // ToLower here follows the current culture, and the case labels are plain ASCII.
            switch (reader.Name.ToLower())
            {
                case "clusterparameterstatuslist":
                    // A repeated clusterparameterstatuslist element replaces the earlier entries
                    // with a new list.
                    _clusterParameterStatusList = new List<ClusterParameterStatus>();
                    AddClusterParameterStatusList(reader);
                    return;
                case "parameterapplystatus":
                    reader.Read();
                    ParameterApplyStatus = reader.Value.Trim();
                    return;
                case "parametergroupname":
                    reader.Read();
                    ParameterGroupName = reader.Value.Trim();
                    return;
            }
        }

        /// <summary>
        /// Only member children become entries, in document order. Other children are not consumed,
        /// so the loop reads on inside them until the end tag at the list's own depth.
        /// </summary>
        private void AddClusterParameterStatusList(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            int currentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Element tag name is 'member' in lower case
                        if (String.Equals(reader.Name, "member", StringComparison.OrdinalIgnoreCase))
                        {
                            ClusterParameterStatus clusterParameterStatus = new ClusterParameterStatus();
                            clusterParameterStatus.ReadXml(reader);
                            _clusterParameterStatusList.Add(clusterParameterStatus);
                        }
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

        private List<ClusterParameterStatus> _clusterParameterStatusList;
    }
}
