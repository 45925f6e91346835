using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.Redshift;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.Redshift
{
    /// <summary>
    /// One page of Redshift clusters; Marker names the next page and is null on the last one.
    /// </summary>
    public class DescribeClustersResponse : DataGetterResponse
    {
        public List<Cluster> Clusters { get; set; } = new List<Cluster>();

        public string Marker { get; set; }
    }
}
