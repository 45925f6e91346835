/*
 * Parses a virtual gateway from JSON and carries a list of them in a response type.
 * VirtualGateway.ReadJson walks forward from the reader's current depth. For property names
 * matched after lower-casing, it copies the gateway id and state, and it stops at the object end
 * of its entry depth. DescribeVirtualGatewaysData exposes a fixed list through a getter, so it is
 * filled in place.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Briritor.Extensions.AWSDataGetter.Data.Response;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect
{
    public class VirtualGateway
    {
        /// <summary>
        /// ReadJson does not read this; it is set by the caller.
        /// </summary>
        public string DataConnectionName { get; set; }

        public string VirtualGatewayId { get; set; }

        public string VirtualGatewayState { get; set; }

        public void ReadJson(AlfaJsonReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == startDepth)
                {
                    break;
                }

                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "virtualgatewayid":
                            VirtualGatewayId = reader.ReadAsString();
                            break;
                        case "virtualgatewaystate":
                            VirtualGatewayState = reader.ReadAsString();
                            break;
                    }
                }
            }
        }
    }

    public class DescribeVirtualGatewaysData : DataGetterResponse
    {
        private readonly List<VirtualGateway> _virtualGateways = new List<VirtualGateway>();
        
        public List<VirtualGateway> VirtualGateways => _virtualGateways;
    }
}
