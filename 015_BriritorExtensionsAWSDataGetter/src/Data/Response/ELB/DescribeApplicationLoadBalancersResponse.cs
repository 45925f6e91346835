using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.ELB;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.ELB
{
    /// <summary>
    /// One page of application load balancers; Marker names the next page and is null on the last one.
    /// </summary>
    public class DescribeApplicationLoadBalancersResponse : DataGetterResponse
    {
        public List<ApplicationLoadBalancer> LoadBalancers { get; set; } = new List<ApplicationLoadBalancer>();

        public string Marker { get; set; }
    }
}
