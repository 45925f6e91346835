/*
 * Carries application load balancers in a DataGetterResponse; the list is created with the object,
 * so it is never null, and callers add to it.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    public class DescribeApplicationLoadBalancersData: DataGetterResponse
    {
        private List<ApplicationLoadBalancer> _loadBalancers = new List<ApplicationLoadBalancer>();

        public List<ApplicationLoadBalancer> LoadBalancers { get { return _loadBalancers; } }
            
    }
}
