using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.CloudFormation
{
    /// <summary>
    /// One page of stacks; NextToken names the next page and is null on the last one.
    /// </summary>
    public class DescribeStacksResponse : DataGetterResponse
    {
        public List<Stack> Stacks { get; set; } = new List<Stack>();

        public string NextToken { get; set; }
    }
}
