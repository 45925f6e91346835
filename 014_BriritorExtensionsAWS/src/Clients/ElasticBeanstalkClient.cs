/*
 * Issues Elastic Beanstalk describe calls for environments and applications. Both methods set the
 * request up with this client's Region and return whatever ExecuteServiceCall produces. Parsing
 * the response is left to the caller.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.ElasticBeanstalk;

namespace Briritor.Extensions.AWS.Clients
{
    public class ElasticBeanstalkClient : ServiceClient, IElasticBeanstalkClient
    {
        public ElasticBeanstalkClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        public ElasticBeanstalkClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse DescribeEnvironments(DescribeEnvironmentsActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }

        /// <summary>
        /// Setup has to come first so the executed request reflects Region, the same order as in
        /// DescribeEnvironments.
        /// </summary>
        public IHttpWebResponse DescribeApplications(DescribeApplicationsActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }
    }
}
