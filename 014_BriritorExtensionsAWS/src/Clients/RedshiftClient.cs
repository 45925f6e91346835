/*
 * Exposes the Redshift DescribeClusters and DescribeTags calls. Each method stamps the client's
 * Region onto the request through SetupRequest, then hands the request to the inherited
 * ExecuteServiceCall and returns the raw response.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.Redshift;
using Briritor.Extensions.AWS.Clients.Interfaces;

namespace Briritor.Extensions.AWS.Clients;

public class RedshiftClient : ServiceClient, IRedshiftClient
{
    public RedshiftClient(string accessKey, string secretKey, string region) : base(accessKey, secretKey, region)
    {
        
    }

    /// <summary>
    /// The two-argument form leaves the choice of region to the ServiceClient base overload.
    /// </summary>
    public RedshiftClient(string accessKey, string secretKey) : base(accessKey, secretKey)
    {
        
    }

    public IHttpWebResponse DescribeClusters(DescribeClustersActionRequest request)
    {
        request.SetupRequest(Region);
        return ExecuteServiceCall(request);
    }

    public IHttpWebResponse DescribeTags(DescribeTagsActionRequest request)
    {
        request.SetupRequest(Region);
        return ExecuteServiceCall(request);
    }
}
