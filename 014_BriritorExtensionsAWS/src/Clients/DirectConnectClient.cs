/*
 * Exposes three Direct Connect describe calls on top of ServiceClient: connections, virtual
 * gateways and virtual interfaces. All three follow one pattern. The request is set up for the
 * client's Region first and then sent by ExecuteServiceCall. The raw response goes back to the
 * caller for parsing.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.DirectConnect;

namespace Briritor.Extensions.AWS.Clients
{
    public class DirectConnectClient : ServiceClient, IDirectConnectClient
    {
        public DirectConnectClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        public DirectConnectClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse DescribeConnections(DescribeConnectionsActionRequest request)
        {
            // Any exception from ExecuteServiceCall passes straight through, because none of these
            // methods catches it.
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeVirtualGateways(DescribeVirtualGatewaysActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeVirtualInterfaces(DescribeVirtualInterfacesActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }
    }
}
