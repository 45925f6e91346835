using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.DirectConnect
{
    /// <summary>
    /// The virtual private gateways of the account in the region.
    /// </summary>
    public class DescribeVirtualGatewaysResponse : DataGetterResponse
    {
        public List<VirtualGateway> VirtualGateways { get; set; } = new List<VirtualGateway>();
    }
}
