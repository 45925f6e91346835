/*
 * Reads an ElastiCache cluster list from an XML file with a forward-only XmlReader. AddClusters
 * finds "CacheClusters" elements, and AddCluster reads each "CacheCluster" child into a
 * CacheCluster, filled by its own ReadXml and given the constructor's region. Names compare
 * case-insensitively, and clusters accumulate in one response field returned after the reader is
 * disposed.
 */
using System;
using System.IO;
using System.Xml;
using Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache;
using Briritor.Extensions.AWSDataGetter.Data.Response.ElastiCache;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.ElastiCache
{
    public class DescribeCacheClustersUnmarshaller : IUnmarshaller<DescribeCacheClustersResponse, string>
    {
        public DescribeCacheClustersUnmarshaller(string region)
        {
            _region = region;
        }

        public DescribeCacheClustersResponse Unmarshall(string filePath)
        {

            using (var stringReader = new StreamReader(filePath))
            using (var reader = XmlReader.Create(stringReader))
                AddClusters(reader);
            return _describeCacheClustersResponse;
        }

        private void AddClusters(System.Xml.XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;

            // On the unread reader this is 0, so the scan covers the file up to the root's end
            // tag.
            int originalDepth = reader.Depth;

            // Keep reading child nodes until we run out, or hit an end element that's at the same level as node.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Each "CacheClusters" element met before that end tag is passed to
                        // AddCluster, so clusters from several such lists end up in one response.
                        if (string.Equals(reader.Name, "CacheClusters", StringComparison.OrdinalIgnoreCase))
                            AddCluster(reader);
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == originalDepth)
                            return;
                        break;
                }
            }
        }

        private void AddCluster(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;

            // This is the depth of the "CacheClusters" start tag, and its end tag returns control
            // to AddClusters. A cluster's own end tag is deeper, so it does not stop this loop.
            int originalDepth = reader.Depth;

            // Keep reading child nodes until we run out, or hit an end element that's at the same level as node.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "CacheCluster", StringComparison.OrdinalIgnoreCase))
                        {
                            var cluster = new CacheCluster(_region);
                            cluster.ReadXml(reader);
                            _describeCacheClustersResponse.Clusters.Add(cluster);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == originalDepth)
                            return;
                        break;
                }

            }
        }
        private string _region;
        /// <summary>
        /// There is one response per instance, so calling Unmarshall again adds to the clusters
        /// already held.
        /// </summary>
        private readonly DescribeCacheClustersResponse _describeCacheClustersResponse = new DescribeCacheClustersResponse();
    }
}
