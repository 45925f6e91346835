/*
 * Sends Elasticsearch domain calls: listing domain names, describing domains and listing tags.
 * Each method prepares the request for this client's Region and executes it through the inherited
 * ServiceClient, returning the response without parsing it.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.Elasticsearch;

namespace Briritor.Extensions.AWS.Clients
{
    public class ElasticsearchClient: ServiceClient, IElasticsearchClient
    {
        public ElasticsearchClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {

        }

        public IHttpWebResponse ListDomainNames(
            ListDomainNamesActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeElasticsearchDomains(
            DescribeElasticsearchDomainsActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        /// <summary>
        /// Which resource's tags are listed is set on the request object, since this client passes
        /// on only the request.
        /// </summary>
        public IHttpWebResponse ListTags(
            ListTagsActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }
    }
}
