using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Exceptions;
using Briritor.Extensions.AWS.Data.Requests.RDS;

namespace Briritor.Extensions.AWS.Clients
{
    /// <summary>
    /// Only the tag lookup translates service errors: a tag lookup for an instance that is gone
    /// becomes an AWSDBInstanceNotFoundException, so the caller can skip that instance.
    /// </summary>
    public class RDSClient : ServiceClient, IRDSClient
    {
        public RDSClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        public RDSClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse DescribeDBInstances(DescribeDBInstancesActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse ListTagsForResource(ListTagsForResourceActionRequest request)
        {
            request.SetupRequest(Region);

            try
            {
                return ExecuteServiceCall(request);
            }
            catch (AWSServiceException x)
            {
                if (x.Message.Contains("DBInstanceNotFound"))
                {
                    throw new AWSDBInstanceNotFoundException(x.Message, x);
                }
                throw;
            }
        }
    }
}
