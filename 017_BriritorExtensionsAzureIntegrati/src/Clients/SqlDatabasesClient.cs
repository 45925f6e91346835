/*
 * Lists servers and databases for the DrabeDexDatabasesClient contract. Each method chooses its
 * own JSON unmarshaller and delegates to the base ExecuteRequest, so both methods share the temp
 * directory given at construction but keep no state between calls.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public class SqlDatabasesClient : AzureClient, DrabeDexDatabasesClient
    {
        public SqlDatabasesClient(string tempDir) : base(tempDir)
        {
        }

        public ListOfServersResponse ListOfServers(ListOfServersRestRequest request)
        {
            var unmarshaller = ListOfServersJsonUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
        public ListOfDatabasesResponse ListOfDatabases(ListOfDatabasesRestRequest request)
        {
            var unmarshaller = ListOfDatabasesJsonUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
    }
}
