using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.SNS
{
    /// <summary>
    /// The subscriptions of one data connection, collected over all pages.
    /// </summary>
    public class ListSubscriptionsData : DataGetterResponse
    {
        public List<Subscription> Subscriptions { get; } = new List<Subscription>();
    }
}
