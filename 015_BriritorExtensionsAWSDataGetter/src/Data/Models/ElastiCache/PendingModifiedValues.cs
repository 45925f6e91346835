/*
 * Reads the pending changes of a cache cluster from an XmlReader. ReadXml walks the element's
 * nodes until its own end tag. ReadElement copies trimmed text for the node type, engine version
 * and node count. The CacheNodeIdsToRemove branch builds a fresh list and fills it through
 * AddCacheNodeIdsToRemove, which consumes that subtree before control returns to ReadXml.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache
{
    public class PendingModifiedValues
    {
        public void ReadXml(XmlReader reader)
        {
            int outerDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ReadElement(reader);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == outerDepth)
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
                return;


            switch (reader.Name)
            {
                case "CacheNodeIdsToRemove":
                    // A fresh list replaces any earlier one, so a repeated element keeps only its
                    // last set of ids; the list must exist before AddCacheNodeIdsToRemove adds to
                    // it.
                    _cacheNodeIdsToRemove = new List<CacheNodeId>();
                    AddCacheNodeIdsToRemove(reader); 
                    break;
                case "CacheNodeType":
                    reader.Read();
                    CacheNodeType = reader.Value.Trim();
                    break;
                case "EngineVersion":
                    reader.Read();
                    EngineVersion = reader.Value.Trim();
                    break;
                case "NumCacheNodes":
                    reader.Read();
                    // Trimmed text like '3' becomes 3; non-numeric text throws FormatException and
                    // out-of-range text throws OverflowException.
                    NumCacheNodes = Convert.ToInt32(reader.Value.Trim());
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Runs with the reader on the CacheNodeIdsToRemove start tag and returns on its end tag;
        /// its empty-element check repeats the one in ReadElement.
        /// </summary>
        private void AddCacheNodeIdsToRemove(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;

            int outerDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Only elements named exactly CacheNodeId, case-sensitive, become entries,
                        // and each entry reads itself from the reader.
                        if (string.Equals(reader.Name, "CacheNodeId"))
                        {
                            CacheNodeId cacheNodeId = new CacheNodeId();
                            cacheNodeId.ReadXml(reader);
                            _cacheNodeIdsToRemove.Add(cacheNodeId);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == outerDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }
        
        /// <summary>
        /// Stays null until a non-empty CacheNodeIdsToRemove element is read; there is no setter.
        /// </summary>
        [XmlElement("AWS_ELASTICACHE_CACHE_NODE_IDS_TO_REMOVE")]
        public List<CacheNodeId> CacheNodeIdsToRemove => _cacheNodeIdsToRemove;

        public string CacheNodeType { get; set; }
        public string EngineVersion { get; set; }
        public int? NumCacheNodes { get; set; }
        private List<CacheNodeId> _cacheNodeIdsToRemove;
    }
}
