/*
 * Fetches the DNS zones of the context's subscription using a newly requested access token, stamps
 * each zone with the context's data connection name and saves them together as one indexed XML
 * file through the base SaveData. Only ImportException is caught and logged; any other exception
 * reaches the caller.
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
    public class DnsImportManager: ImportManager
    {
        public IDnsClient Client { get; set; }
        
        public DnsImportManager(ImportContext context): base(context)
        {
            // The client is given the context's temp folder, and the public setter allows a
            // different IDnsClient to be put in after construction.
            Client = new DnsClient(context.TempDir);
        }
        
        public void ImportListOfDnsZones()
        {
            try
            {
                string accessToken = GeAccessToken();
                var request = new ListOfDnsZonesRestRequest(Context.SubscriptionId, accessToken);
                var response = Client.ListOfDnsZones(request);
                
                Context?.LogWriter?.WriteInfo(string.Format(Constants.Messages.Info.DnsZonesImportSuccess, response.DnsZones.Count));

                var dnsData = new DnsData();
                // With zero zones the success line is still logged with count 0, but no file is
                // saved, so the base class's file index is left unchanged.
                if (response.DnsZones.Count == 0)
                    return;
                foreach(var dnsZone in response.DnsZones)
                {
                    dnsZone.DataConnectionName = Context.DataConnectionName;
                    dnsData.DnsZones.Add(dnsZone);
                }
                SaveData(dnsData, Context.TempDir, Context.ImportFile);
            }
            catch (ImportException ex)
            {
                Context?.LogWriter?.WriteError(String.Format(Constants.Messages.Error.DnsZonesImportError, ex.Message));
            }
        }
    }
}
