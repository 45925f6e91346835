/*
 * Declares the single Device Farm call a client offers, listing devices and returning the HTTP
 * response.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.DeviceFarm;

namespace Briritor.Extensions.AWS.Clients.Interfaces
{
    public interface IDeviceFarmClient
    {
        IHttpWebResponse ListDevices(ListDevicesActionRequest request);
    }
}
