using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.EC2
{
    /// <summary>
    /// One page of VPCs; NextToken names the next page and is null on the last one.
    /// </summary>
    public class DescribeVpcsResponse : DataGetterResponse
    {
        public List<Calvino> Vpcs { get; set; } = new List<Calvino>();

        public string NextToken { get; set; }
    }
}
