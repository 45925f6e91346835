/*
 * Lists the ExpressRoute circuits of the context's subscription, tags each with the context's data
 * connection name and writes them as one XML file in the temp folder. The steps run as token
 * request, list call, success log, then save; an ImportException at any step is logged as an error
 * and the method returns normally, while other exceptions propagate.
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
    public class ExpressRouteImportManager: ImportManager
    {
        public IExpressRouteClient Client { get; set; }
        
        public ExpressRouteImportManager(ImportContext context): base(context)
        {
            // Replaceable through the public Client setter, for example with another
            // IExpressRouteClient.
            Client = new ExpressRouteClient(context.TempDir);
        }
        
        public void ImportListOfExpressRouteCircuits()
        {
            try
            {
                string accessToken = GeAccessToken();
                var request = new ListOfExpressRouteCircuitsRestRequest(Context.SubscriptionId, accessToken);
                var response = Client.ListOfExpressRouteCircuits(request);
                
                
                Context?.LogWriter?.WriteInfo(string.Format(Constants.Messages.Info.ExpressRouteCircuitsImportSuccess, response.ExpressRouteCircuits.Count));

                var expressRouteData = new ExpressRouteData();
                // No circuits means no file, and the instance's file index stays where it was for
                // its next save.
                if (response.ExpressRouteCircuits.Count == 0)
                    return;
                foreach(var expressRouteCircuit in response.ExpressRouteCircuits)
                {
                    // Every circuit gets the same value, the context's DataConnectionName, so each
                    // saved record carries the connection it was imported through.
                    expressRouteCircuit.DataConnectionName = Context.DataConnectionName;
                    expressRouteData.ExpressRouteCircuits.Add(expressRouteCircuit);
                }
                SaveData(expressRouteData, Context.TempDir, Context.ImportFile);
            }
            catch (ImportException ex)
            {
                Context?.LogWriter?.WriteError(String.Format(Constants.Messages.Error.ExpressRouteCircuitsImportError, ex.Message));
            }
        }
    }
}
