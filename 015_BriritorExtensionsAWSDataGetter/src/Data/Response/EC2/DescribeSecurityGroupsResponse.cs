using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.EC2
{
    /// <summary>
    /// One page of security groups; NextToken names the next page and is null on the last one.
    /// </summary>
    public class DescribeSecurityGroupsResponse : DataGetterResponse
    {
        public List<Ec2SecurityGroup> SecurityGroups { get; set; } = new List<Ec2SecurityGroup>();

        public string NextToken { get; set; }
    }
}
