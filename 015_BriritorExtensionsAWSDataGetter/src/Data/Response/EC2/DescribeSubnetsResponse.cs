using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.EC2
{
    /// <summary>
    /// One page of subnets; NextToken names the next page and is null on the last one.
    /// </summary>
    public class DescribeSubnetsResponse : DataGetterResponse
    {
        public List<Ec2Subnet> Subnets { get; set; } = new List<Ec2Subnet>();

        public string NextToken { get; set; }
    }
}
