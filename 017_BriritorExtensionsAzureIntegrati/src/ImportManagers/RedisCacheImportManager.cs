/*
 * Requests the Redis caches of the context's subscription, marks each with the context's data
 * connection name and saves the set as one XML file through SaveData with the next file index. An
 * ImportException from the token request, the list call or the save is written to the log and
 * swallowed; other exception types propagate.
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
    public class RedisCacheImportManager: ImportManager
    {
        public IRedisCacheClient Client { get; set; }
        
        public RedisCacheImportManager(ImportContext context): base(context)
        {
            // Built from the context's temp folder; the public Client property can swap in another
            // IRedisCacheClient.
            Client = new RedisCacheClient(context.TempDir);
        }
        
        public void ImportListOfRedisCaches()
        {
            try
            {
                string accessToken = GeAccessToken();
                var request = new ListOfRedisCachesRestRequest(Context.SubscriptionId, accessToken);
                var response = Client.ListOfRedisCaches(request);
                
                Context?.LogWriter?.WriteInfo(string.Format(Constants.Messages.Info.RedisCachesImportSuccess, response.RedisCaches.Count));

                var redisData = new RedisCacheData();
                // A count of zero still gets its success log line but returns before saving, so no
                // file is created.
                if (response.RedisCaches.Count == 0)
                    return;
                foreach(var redisCahce in response.RedisCaches)
                {
                    redisCahce.DataConnectionName = Context.DataConnectionName;
                    redisData.RedisCaches.Add(redisCahce);
                }
                SaveData(redisData, Context.TempDir, Context.ImportFile);
            }
            catch (ImportException ex)
            {
                Context?.LogWriter?.WriteError(String.Format(Constants.Messages.Error.RedisCachesImportError, ex.Message));
            }
        }
    }
}
