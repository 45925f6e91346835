using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.EC2
{
    /// <summary>
    /// One page of instances; NextToken names the next page and is null on the last one.
    /// </summary>
    public class DescribeInstancesResponse : DataGetterResponse
    {
        public List<Instance> Instances { get; set; } = new List<Instance>();

        public string NextToken { get; set; }
    }
}
