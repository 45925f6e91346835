/*
 * Contract for storage listings: accounts and account keys on the management side, then
 * containers, blobs, queues, tables and shares within an account. StorageServicesClient implements
 * it, parsing tables as JSON and the other data listings as XML.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public interface IStorageServicesClient
    {
        ListOfStorageAccountsResponse ListOfStorageAccounts(ListOfStorageAccountsRestRequest request);
        ListOfStorageAccountKeysResponse ListOfStorageAccountKeys(ListOfStorageAccountKeysRestRequest request);
        ListOfContainersResponse ListOfContainers(ListOfContainersRestRequest request);
        ListOfBlobsResponse ListOfBlobs(ListOfBlobsRestRequest request);
        ListOfQueuesResponse ListOfQueues(ListOfQueuesRestRequest request);
        ListOfTablesResponse ListOfTables(ListOfTablesRestRequest request);
        ListOfSharesResponse ListOfShares(ListOfSharesRestRequest request);
    }
}
