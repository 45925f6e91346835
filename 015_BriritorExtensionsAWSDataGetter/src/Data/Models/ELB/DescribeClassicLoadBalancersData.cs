/*
 * Carries classic load balancers in a DataGetterResponse; the list exists from construction and
 * callers add to it through the getter.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    public class DescribeClassicLoadBalancersData : DataGetterResponse
    {
        private List<ClassicLoadBalancer> _loadBalancers = new List<ClassicLoadBalancer>();

        public List<ClassicLoadBalancer> LoadBalancers { get { return _loadBalancers; } }        
    }
}
