using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.EC2
{
    /// <summary>
    /// One page of images; NextToken names the next page and is null on the last one.
    /// </summary>
    public class DescribeImagesResponse : DataGetterResponse
    {
        public List<Image> Images { get; set; } = new List<Image>();

        public string NextToken { get; set; }
    }
}
