/*
 * Contract for listing servers and their databases, implemented by SqlDatabasesClient, with one
 * parsed response per request.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public interface DrabeDexDatabasesClient
    {
        ListOfServersResponse ListOfServers(ListOfServersRestRequest request);
        ListOfDatabasesResponse ListOfDatabases(ListOfDatabasesRestRequest request);
    }
}
