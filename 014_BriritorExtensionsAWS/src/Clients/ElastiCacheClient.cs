/*
 * Wraps the ElastiCache describe-clusters and list-tags calls, each preparing the request with the
 * client's Region before ExecuteServiceCall. Tag listing also narrows failures. An
 * AWSServiceException whose message names a missing cluster or an invalid ARN becomes a dedicated
 * exception, and other service errors pass through unchanged.
 */
using System;

using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Exceptions;
using Briritor.Extensions.AWS.Data.Requests.ElastiCache;

namespace Briritor.Extensions.AWS.Clients
{
    public class ElastiCacheClient : ServiceClient, IElastiCacheClient
    {
        public ElastiCacheClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        public ElastiCacheClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse DescribeCacheClusters(DescribeCacheClustersActionRequest request)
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
                // This is a case-sensitive substring test on the message. For example, a message
                // containing InvalidARN is rethrown as AWSElastiCacheListTagsForResourceException,
                // which carries only that message text.
                if (x.Message.Contains("CacheClusterNotFound") ||
                    x.Message.Contains("InvalidARN"))
                {
                    throw new AWSElastiCacheListTagsForResourceException(x.Message);
                }
				else
				{
                	// A bare throw keeps the original exception and its stack trace.
                	throw;
				}
            }
        }
    }
}
