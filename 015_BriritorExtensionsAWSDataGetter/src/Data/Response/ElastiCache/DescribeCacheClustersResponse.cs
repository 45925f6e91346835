using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.ElastiCache
{
    /// <summary>
    /// One page of cache clusters; Marker names the next page and is null on the last one.
    /// </summary>
    public class DescribeCacheClustersResponse : DataGetterResponse
    {
        public List<CacheCluster> Clusters { get; set; } = new List<CacheCluster>();

        public string Marker { get; set; }
    }
}
