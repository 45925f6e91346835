/*
 * Imports the subscription's resource groups page by page: the public method gets one access token
 * and builds the first request, and the private overload lists a page, saves it as its own indexed
 * XML file and calls itself for the next page. An ImportException on any page is logged once at
 * the outer method, and pages saved before it remain on disk.
 */
using System;
using System.Linq;
using Briritor.Extensions.AzureIntegration.Clients;
using Briritor.Extensions.AzureIntegration.Data;
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.AzureIntegration.Exceptions;

namespace Briritor.Extensions.AzureIntegration.ImportManagers
{
    public class ResourceGroupsImportManager: ImportManager
    {
        public IResourceManagementClient Client { get; set; }
        
        public ResourceGroupsImportManager(ImportContext context): base(context)
        {
            Client = new ResourceGroupsClient(context.TempDir);
        }
        
        public void ImportListOfResourceGroups()
        {
            try
            {
                string accessToken = GeAccessToken();
                var request = new ListOfResourceGroupsRestRequest(Context.SubscriptionId, accessToken);
                ImportListOfResourceGroups(request);
            }
            catch (ImportException ex)
            {
                Context?.LogWriter?.WriteError(String.Format(Constants.Messages.Error.ResourceGroupsImportError, ex.Message));
            }
        }

        private void ImportListOfResourceGroups(ListOfResourceGroupsRestRequest request)
        {
            var response = Client.ListOfResourceGroups(request);
            
            Context?.LogWriter?.WriteInfo(String.Format(Constants.Messages.Info.ResourceGroupsImportSuccess, response.ResourceGroups.Count));

            // A page with no groups ends the import at this point, before NextPageLink is looked
            // at.
            if (response.ResourceGroups.Count == 0)
                return;

            var resourceManagementData = new ResourceManagementData();
            foreach(var resourceGroup in response.ResourceGroups)
            {
                resourceGroup.DataConnectionName = Context.DataConnectionName;
                resourceManagementData.ResourceGroups.Add(resourceGroup);
            }
            SaveData(resourceManagementData, Context.TempDir, Context.ImportFile);
            
            if (response.NextPageLink != null)
            {
                // The same request object, and so the same access token, is reused with its Uri
                // pointed at the next page; each further page goes one level deeper in the
                // recursion.
                request.Uri = response.NextPageLink;
                ImportListOfResourceGroups(request);
            }
        }
    }
}
