using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.DirectConnect
{
    /// <summary>
    /// The virtual interfaces of the account in the region.
    /// </summary>
    public class DescribeVirtualInterfacesResponse : DataGetterResponse
    {
        public List<VirtualInterface> VirtualInterfaces { get; set; } = new List<VirtualInterface>();
    }
}
