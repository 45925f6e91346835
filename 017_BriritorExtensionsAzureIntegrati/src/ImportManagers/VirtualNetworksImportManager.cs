/*
 * Lists all virtual networks of Context.SubscriptionId with a fresh access token. It tags each
 * network with the context's DataConnectionName and saves them as one batch to Context.ImportFile
 * under Context.TempDir.
 */
using Briritor.Extensions.AzureIntegration.Clients;
using static Briritor.Extensions.AzureIntegration.Constants;
using Briritor.Extensions.AzureIntegration.Data;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Exceptions;
using System;

namespace Briritor.Extensions.AzureIntegration.ImportManagers
{
	public class VirtualNetworksImportManager : ImportManager
	{
		public IVirtualNetworksClient Client { get; set; }

		public VirtualNetworksImportManager(ImportContext context) : base(context)
		{
			Client = new VirtualNetworksClient(context.TempDir);
		}

		/// <summary>
		/// The count is logged before the empty check, so zero networks are reported and nothing is
		/// saved. An ImportException is logged as an error and not rethrown; other exceptions pass
		/// through to the caller.
		/// </summary>
		public void ImportListOfVirtualNetworks()
		{
			try
			{
				var accessToken = GeAccessToken();
				var request = new ListOfVirtualNetworksRestRequest(Context.SubscriptionId, accessToken);
				var response = Client.ListOfVirtualNetworks(request);
				Context?.LogWriter?.WriteInfo(string.Format(Messages.Info.VirtualNetworksImportSuccess, response.VirtualNetworks.Count));

				var data = new VirtualNetworkData();
				if (response.VirtualNetworks.Count == 0)
				{
					return;
				}

				foreach (var vNet in response.VirtualNetworks)
				{
					vNet.DataConnectionName = Context.DataConnectionName;
					data.VirtualNetworks.Add(vNet);
				}

				SaveData(data, Context.TempDir, Context.ImportFile);
			}
			catch (ImportException e)
			{
				Context?.LogWriter?.WriteError(string.Format(Messages.Error.VirtualNetworksDataImportError, e.Message));
			}
		}
	}
}
