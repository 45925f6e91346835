using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.ELB
{
    /// <summary>
    /// The tags of the load balancers asked for, each bound to its load balancer.
    /// </summary>
    public class DescribeTagsResponse : DataGetterResponse
    {
        public List<Tag> Tags { get; set; } = new List<Tag>();
    }
}
