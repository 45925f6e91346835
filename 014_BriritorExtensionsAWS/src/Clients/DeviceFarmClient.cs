/*
 * Lists Device Farm devices by setting the request up for this client's Region and running it
 * through the inherited ExecuteServiceCall, returning its response unchanged.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.DeviceFarm;

namespace Briritor.Extensions.AWS.Clients
{
    public class DeviceFarmClient : ServiceClient, IDeviceFarmClient
    {
        public DeviceFarmClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        public DeviceFarmClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse ListDevices(ListDevicesActionRequest request)
        {
            // Region is read at call time, so its value depends on which constructor built this
            // client.
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }
    }
}
