using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.SQS
{
    /// <summary>
    /// The queues of one data connection, collected over all pages.
    /// </summary>
    public class ListQueuesData : DataGetterResponse
    {
        public List<Queue> Queues { get; } = new List<Queue>();
    }
}
