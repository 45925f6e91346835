/*
 * Groups ElastiCache tags and cache clusters for XmlSerializer output. Both lists are created
 * empty, cannot be replaced, and write each item as a repeated AWS_ELASTICACHE_ element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache
{
    public class ElastiCacheData
    {
        [XmlElement("AWS_ELASTICACHE_TAGS")]
        public List<Tag> Tags => _tags;

        [XmlElement("AWS_ELASTICACHE_CACHE_CLUSTERS")]
        public List<CacheCluster> CacheClusters => _cacheClusters;

        private List<Tag> _tags = new List<Tag>();
        private List<CacheCluster> _cacheClusters = new List<CacheCluster>();
    }
}
