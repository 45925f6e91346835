using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.SQS;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.SQS
{
    /// <summary>
    /// One page of queues; NextToken names the next page and is null on the last one.
    /// </summary>
    public class ListQueuesResponse : DataGetterResponse
    {
        public List<Queue> Queues { get; set; } = new List<Queue>();

        public string NextToken { get; set; }
    }
}
