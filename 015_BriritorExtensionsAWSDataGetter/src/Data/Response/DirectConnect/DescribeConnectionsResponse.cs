using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.DirectConnect
{
    /// <summary>
    /// The Direct Connect connections of the account in the region.
    /// </summary>
    public class DescribeConnectionsResponse : DataGetterResponse
    {
        public List<Connection> Connections { get; set; } = new List<Connection>();
    }
}
