using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.ELB;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.ELB
{
    /// <summary>
    /// One page of classic load balancers; Marker names the next page and is null on the last one.
    /// </summary>
    public class DescribeClassicLoadBalancersResponse : DataGetterResponse
    {
        public List<ClassicLoadBalancer> LoadBalancers { get; set; } = new List<ClassicLoadBalancer>();

        public string Marker { get; set; }
    }
}
