using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.SNS;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.SNS
{
    /// <summary>
    /// One page of subscriptions; NextToken names the next page and is null on the last one.
    /// </summary>
    public class ListSubscriptionsResponse : DataGetterResponse
    {
        public List<Subscription> Subscriptions { get; set; } = new List<Subscription>();

        public string NextToken { get; set; }
    }
}
