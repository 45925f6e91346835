/*
 * Contract for listing resource groups; ResourceGroupsClient is the class that implements it.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public interface IResourceManagementClient
    {
        ListOfResourceGroupsResponse ListOfResourceGroups(ListOfResourceGroupsRestRequest request);
    }
}
