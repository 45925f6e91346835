using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.CloudFormation
{
    /// <summary>
    /// One page of the resources of a stack; NextToken names the next page and is null on the last one.
    /// </summary>
    public class ListStackResourcesResponse : DataGetterResponse
    {
        public List<StackResourceSummary> StackResourceSummaries { get; set; } = new List<StackResourceSummary>();

        public string NextToken { get; set; }
    }
}
