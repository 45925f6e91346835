/*
 * Lists storage resources at two levels: the accounts and their keys, then the containers, blobs,
 * queues, tables and shares inside an account. Each method only picks the unmarshaller that
 * matches the format of its response and passes it with the request to the base ExecuteRequest,
 * which stages the body in a temp file before parsing. The class keeps no state between calls
 * beyond the temp directory given at construction.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public class StorageServicesClient : AzureClient, IStorageServicesClient
    {
        public StorageServicesClient(string tempDir) : base(tempDir)
        {
        }

        // Control Plane
        public ListOfStorageAccountsResponse ListOfStorageAccounts(ListOfStorageAccountsRestRequest request)
        {
            var unmarshaller = ListOfStorageAccountsJsonUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
        /// <summary>
        /// Keys travel the same path as every other response, so they are briefly written to a file
        /// under TempDir before parsing, and that file is deleted in the base class's finally
        /// block.
        /// </summary>
        public ListOfStorageAccountKeysResponse ListOfStorageAccountKeys(ListOfStorageAccountKeysRestRequest request)
        {
            var unmarshaller = ListOfStorageAccountKeysJsonUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }

        // Data Plane
        public ListOfContainersResponse ListOfContainers(ListOfContainersRestRequest request)
        {
            // Among the data-plane listings, only tables use a JSON unmarshaller, while
            // containers, blobs, queues and shares use XML ones, so each request type must yield
            // the format its unmarshaller expects.
            var unmarshaller = ListOfContainersXmlUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
        public ListOfBlobsResponse ListOfBlobs(ListOfBlobsRestRequest request)
        {
            var unmarshaller = ListOfBlobsXmlUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
        public ListOfQueuesResponse ListOfQueues(ListOfQueuesRestRequest request)
        {
            var unmarshaller = ListOfQueuesXmlUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
        public ListOfTablesResponse ListOfTables(ListOfTablesRestRequest request)
        {
            var unmarshaller = ListOfTablesJsonUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
        public ListOfSharesResponse ListOfShares(ListOfSharesRestRequest request)
        {
            var unmarshaller = ListOfSharesXmlUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
    }
}
