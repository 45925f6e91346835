/*
 * Declares the Auto Scaling calls a client offers; each takes an action request and returns the
 * HTTP response of the call.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.AutoScaling;

namespace Briritor.Extensions.AWS.Clients.Interfaces
{
    public interface IAutoScalingClient
    {
        IHttpWebResponse DescribeAutoScalingInstances(DescribeAutoScalingInstancesActionRequest request);
        IHttpWebResponse DescribeTags(DescribeAutoScalingTagsActionRequest request);
    }
}
