/*
 * Sends EC2 describe calls for VPCs, instances, images, volumes, security groups and subnets. All
 * six methods follow one pattern: the request is prepared for this client's Region by its own
 * SetupRequest, then executed through ServiceClient. The response is returned as it is, so any
 * paging or parsing is left to the caller.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.EC2;

namespace Briritor.Extensions.AWS.Clients
{
    public class EC2Client: ServiceClient, IEC2Client
    {
        /// <summary>
        /// The credentials and region go straight to ServiceClient, and the Region each method
        /// passes to SetupRequest is read back from that base class.
        /// </summary>
        public EC2Client(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {

        }

        public IHttpWebResponse DescribeVpcs(DescribeVpcsActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeInstances(DescribeInstancesActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeImages(DescribeImagesActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeVolumes(DescribeVolumesActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeSecurityGroups(DescribeSecurityGroupsActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeSubnets(DescribeSubnetsActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }
    }
}
