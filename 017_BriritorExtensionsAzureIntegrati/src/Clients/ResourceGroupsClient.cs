/*
 * Lists resource groups for IResourceManagementClient. Like the other clients, it only picks the
 * JSON unmarshaller and leaves running the request, staging the body in the temp directory and
 * parsing it to the base class.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public class ResourceGroupsClient : AzureClient, IResourceManagementClient
    {
        public ResourceGroupsClient(string tempDir) : base(tempDir)
        {
        }

        public ListOfResourceGroupsResponse ListOfResourceGroups(ListOfResourceGroupsRestRequest request)
        {
            var unmarshaller = ListOfResourceGroupsJsonUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
    }
}
