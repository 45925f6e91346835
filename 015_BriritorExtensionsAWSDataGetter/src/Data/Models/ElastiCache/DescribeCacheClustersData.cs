/*
 * Adds a list of CacheCluster results to a DataGetterResponse, exposed as Clusters; it is created
 * at construction and has no setter.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache
{
    public class DescribeCacheClustersData : DataGetterResponse
    {
        private List<CacheCluster> _cacheClusters = new List<CacheCluster>();

        public List<CacheCluster> Clusters => _cacheClusters;
    }
}
