/*
 * Issues Route 53 ListHostedZones and ListResourceRecordSets calls. Each method sets up its
 * request with the inherited Region and executes it through ServiceClient, returning the unparsed
 * response.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.Route53;

namespace Briritor.Extensions.AWS.Clients;

public class Route53Client : ServiceClient, IRoute53Client
{
    /// <summary>
    /// This is the only constructor, so Region always comes from the base overload.
    /// </summary>
    public Route53Client(string accessKey, string secretKey) : base(accessKey, secretKey)
    {
        
    }

    public IHttpWebResponse ListHostedZones(ListHostedZonesActionRequest request)
    {
        request.SetupRequest(Region);
        return ExecuteServiceCall(request);
    }

    public IHttpWebResponse ListResourceRecordSets(ListResourceRecordSetsActionRequest request)
    {
        request.SetupRequest(Region);
        return ExecuteServiceCall(request);
    }
}
