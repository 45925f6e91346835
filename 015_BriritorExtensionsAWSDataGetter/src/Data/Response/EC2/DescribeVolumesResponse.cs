using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.EC2
{
    /// <summary>
    /// One page of volumes; NextToken names the next page and is null on the last one.
    /// </summary>
    public class DescribeVolumesResponse : DataGetterResponse
    {
        public List<Volume> Volumes { get; set; } = new List<Volume>();

        public string NextToken { get; set; }
    }
}
