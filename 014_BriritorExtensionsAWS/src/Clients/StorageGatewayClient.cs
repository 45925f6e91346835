/*
 * Provides the Storage Gateway ListGateways, DescribeGatewayInformation and ListTagsForResource
 * calls. Each method sets up its request with the client's Region, runs it through the inherited
 * ExecuteServiceCall and returns the raw IHttpWebResponse without catching service errors.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.StorageGateway;
using Briritor.Extensions.AWS.Clients.Interfaces;

namespace Briritor.Extensions.AWS.Clients;

public class StorageGatewayClient : ServiceClient, IStorageGatewayClient
{
    public StorageGatewayClient(string accessKey, string secretKey, string region) : base(accessKey, secretKey, region)
    {
        
    }

    public StorageGatewayClient(string accessKey, string secretKey) : base(accessKey, secretKey)
    {
        
    }
    public IHttpWebResponse ListGateways(ListGatewaysActionRequest request)
    {
        // Unlike the S3 lookups, no failure is translated here, so any exception from
        // ExecuteServiceCall reaches the caller.
        request.SetupRequest(Region);
        return ExecuteServiceCall(request);
    }
    
    public IHttpWebResponse DescribeGatewayInformation(DescribeGatewayInformationActionRequest request)
    {
        request.SetupRequest(Region);
        return ExecuteServiceCall(request);
    }

    public IHttpWebResponse ListTagsForResource(ListTagsForResourceActionRequest request)
    {
        request.SetupRequest(Region);
        return ExecuteServiceCall(request);
    }
}
