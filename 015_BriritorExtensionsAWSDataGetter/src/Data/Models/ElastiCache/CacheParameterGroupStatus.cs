/*
 * Reads a cache parameter group's status from the element the reader is on: its name, its apply
 * status and the node ids waiting for a reboot. ReadXml hands each child start tag to ReadElement.
 * CacheNodeIdsToReboot gets a fresh list, which AddCacheNodeIdsToReboot fills with one CacheNodeId
 * per CacheNodeId child. Both loops end on the end tag at their starting depth, so the reader
 * finishes on this element's end tag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache
{
    public class CacheParameterGroupStatus
    {
        /// <summary>
        /// Null until a non-empty CacheNodeIdsToReboot element is read; an open and close pair with
        /// no children gives an empty list.
        /// </summary>
        private List<CacheNodeId> _cacheNodeIdsToReboot;

        [XmlElement("AWS_ELASTICACHE_CACHE_NODE_IDS_TO_REBOOT")]
        public List<CacheNodeId> CacheNodeIdsToReboot => _cacheNodeIdsToReboot;

        public string CacheParameterGroupName { get; set; }

        public string ParameterApplyStatus { get; set; }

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
                case "CacheNodeIdsToReboot":
                    _cacheNodeIdsToReboot = new List<CacheNodeId>();
                    AddCacheNodeIdsToReboot(reader);
                    break;

                case "CacheParameterGroupName":
                    reader.Read();
                    CacheParameterGroupName = reader.Value.Trim();
                    break;

                case "ParameterApplyStatus":
                    reader.Read();
                    ParameterApplyStatus = reader.Value.Trim();
                    break;
            }
        }

        /// <summary>
        /// Trace with the list at depth d: each CacheNodeId start tag is at d+1, and
        /// CacheNodeId.ReadXml steps onto its text at d+2. The following end tag at d+1 is ignored,
        /// so only the list's end tag at d returns.
        /// </summary>
        private void AddCacheNodeIdsToReboot(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var entryDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "CacheNodeId"))
                        {
                            var cacheNodeId = new CacheNodeId();
                            cacheNodeId.ReadXml(reader);
                            _cacheNodeIdsToReboot.Add(cacheNodeId);
                        }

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
    }
}
