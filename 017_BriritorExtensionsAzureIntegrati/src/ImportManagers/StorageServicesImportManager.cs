/*
 * Loads a subscription's storage accounts and the containers, blobs, queues, tables and file
 * shares inside them, and saves each batch to Context.ImportFile under Context.TempDir through
 * SaveData. Calls must run in order: ImportListOfStorageAccounts, then
 * GetAndSaveStorageAccountKeys, which sets AccountKey on each account object, and after that the
 * per-account imports, which sign their requests with that name and key. Blobs also need the list
 * returned by ImportListOfContainers. An ImportException is caught for each account or container
 * and logged, so one failure does not stop the rest.
 */
using Briritor.Extensions.AzureIntegration.Clients;
using static Briritor.Extensions.AzureIntegration.Constants;
using Briritor.Extensions.AzureIntegration.Data;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Exceptions;
using Briritor.Extensions.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.AzureIntegration.ImportManagers
{
	public class StorageServicesImportManager : ImportManager
	{
		public IStorageServicesClient Client { get; set; }
		/// <summary>
		/// These counters add up across every call on this instance and are never reset, so a
		/// second run reports running totals.
		/// </summary>
		private int _importedSharesCount = 0;
		private int _importedBlobsCount = 0;
		private int _importedQueuesCount = 0;
		private int _importedTablesCount = 0;

		public StorageServicesImportManager(ImportContext context) : base(context)
		{
			Client = new StorageServicesClient(context.TempDir);
		}

		/// <summary>
		/// Returns an empty list when there are no accounts or when an ImportException occurs. Each
		/// account is tagged with the context's DataConnectionName before it is saved.
		/// </summary>
		public List<StorageAccount> ImportListOfStorageAccounts()
		{
			try
			{
				var accessToken = GeAccessToken();
				var request = new ListOfStorageAccountsRestRequest(Context.SubscriptionId, accessToken);
				var response = Client.ListOfStorageAccounts(request);
				// The count is logged before the empty check, so a result of zero accounts is
				// still reported.
				Context?.LogWriter?.WriteInfo(string.Format(Messages.Info.StorageAccountsImportSuccess, response.StorageAccounts.Count));

				if (response.StorageAccounts.Count == 0)
				{
					return response.StorageAccounts;
				}

				var data = new StorageData();
				foreach (var storageAccount in response.StorageAccounts)
				{
					storageAccount.DataConnectionName = Context.DataConnectionName;
					data.StorageAccounts.Add(storageAccount);
				}

				SaveData(data, Context.TempDir, Context.ImportFile);
				return data.StorageAccounts;
			}
			catch (ImportException e)
			{
				Context?.LogWriter?.WriteError(string.Format(Messages.Error.StorageAccountsImportError, e.Message));
				return new List<StorageAccount>();
			}
		}

		/// <summary>
		/// One access token is fetched and reused for every account in the list.
		/// </summary>
		public void GetAndSaveStorageAccountKeys(List<StorageAccount> storageAccounts)
		{
			var accessToken = GeAccessToken();
			foreach (var storageAccount in storageAccounts)
			{
				GetAndSaveStorageAccountKeys(storageAccount, accessToken);
			}
		}

		private void GetAndSaveStorageAccountKeys(StorageAccount sa, string accessToken)
		{
			try
			{
				var request = new ListOfStorageAccountKeysRestRequest(sa.Name, sa.ResourceGroup, Context.SubscriptionId, accessToken);
				var response = Client.ListOfStorageAccountKeys(request);

				// Only the first key's Value is kept. AccountKey becomes null when the response
				// has no StorageAccountKeys or no Keys.
				sa.AccountKey = response.StorageAccountKeys?.Keys?[0].Value;
			}
			catch (ImportException e)
			{
				Context?.LogWriter?.WriteError(string.Format(Messages.Error.StorageAccountKeysImportError, e.Message));
			}
		}

		/// <summary>
		/// The containers of all accounts, across all pages, are collected into one list, and the
		/// logged count is that list's size.
		/// </summary>
		public List<Container> ImportListOfContainers(List<StorageAccount> storageAccounts)
		{
			var containers = new List<Container>();

			foreach (var sa in storageAccounts)
			{
				containers.AddRange(ImportListOfContainers(sa));
			}
			Context?.LogWriter?.WriteInfo(string.Format(Messages.Info.StorageContainersImportSuccess, containers.Count));
			return containers;
		}

		private List<Container> ImportListOfContainers(StorageAccount sa)
		{
			try
			{
				var request = new ListOfContainersRestRequest(sa.Name, sa.AccountKey);
				return ImportListOfContainers(request);
			}
			catch (ImportException e)
			{
				Context?.LogWriter?.WriteError(string.Format(Messages.Error.StorageContainersImportError, e.Message));
				return new List<Container>();
			}
		}

		/// <summary>
		/// Handles one page per call. It saves the page, then writes the marker into the same
		/// request object and recurses, adding later pages to the result. For pages of 5000 and 200
		/// containers it saves two batches and returns 5200. An empty page returns at once and no
		/// further pages are requested.
		/// </summary>
		private List<Container> ImportListOfContainers(ListOfContainersRestRequest request)
		{
			var response = Client.ListOfContainers(request);

			var data = new StorageData();
			if (response.Containers.Count == 0)
			{
				return data.Containers;
			}

			foreach (var container in response.Containers)
			{
				container.StorageAccount = request.StorageAccountName;
				data.Containers.Add(container);
			}

			SaveData(data, Context.TempDir, Context.ImportFile);

			if (response.NextPageMarker != null)
			{
				request.NextPageMarker = response.NextPageMarker;
				data.Containers.AddRange(ImportListOfContainers(request));
			}

			return data.Containers;
		}

		public void ImportListOfBlobs(List<StorageAccount> storageAccounts, List<Container> containers)
		{
			foreach (var container in containers)
			{
				// Single throws if no account, or more than one account, has the container's
				// StorageAccount name. That exception is not an ImportException, so it is not
				// caught here and ends the whole blob import.
				var containerSa = storageAccounts.Single(acc => acc.Name.Equals(container.StorageAccount));
				ImportListOfBlobs(containerSa.Name, containerSa.AccountKey, container.Name);
			}
			Context?.LogWriter?.WriteInfo(string.Format(Messages.Info.BlobsImportSuccess, _importedBlobsCount));
		}

		private void ImportListOfBlobs(string storageAccountName, string storageAccountKey, string containerName)
		{
			try
			{
				var request = new ListOfBlobsRestRequest(storageAccountName, storageAccountKey, containerName);
				ImportListOfBlobs(request);
			}
			catch (ImportException e)
			{
				Context?.LogWriter?.WriteError(string.Format(Messages.Error.BlobsImportError, e.Message));
			}
		}

		/// <summary>
		/// Paging follows the same pattern as containers: save the batch, add it to
		/// _importedBlobsCount, then recurse with the marker until it is null or a page is empty.
		/// </summary>
		private void ImportListOfBlobs(ListOfBlobsRestRequest request)
		{
			var response = Client.ListOfBlobs(request);
			if (response.Blobs.Count == 0)
			{
				return;
			}

			var data = new StorageData();

			foreach (var blob in response.Blobs)
			{
				blob.Container = request.Container;
				data.Blobs.Add(blob);
			}

			_importedBlobsCount += data.Blobs.Count;
			SaveData(data, Context.TempDir, Context.ImportFile);

			if (response.NextPageMarker != null)
			{
				request.NextPageMarker = response.NextPageMarker;
				ImportListOfBlobs(request);
			}
		}

		public void ImportListOfQueues(List<StorageAccount> storageAccounts)
		{
			foreach (var sa in storageAccounts)
			{
				ImportListOfQueues(sa);
			}
			Context?.LogWriter?.WriteInfo(string.Format(Messages.Info.QueuesImportSuccess, _importedQueuesCount));
		}

		private void ImportListOfQueues(StorageAccount sa)
		{
			try
			{
				var request = new ListOfQueuesRestRequest(sa.Name, sa.AccountKey);
				ImportListOfQueues(request);
			}
			catch (ImportException e)
			{
				Context?.LogWriter?.WriteError(string.Format(Messages.Error.QueuesImportError, e.Message));
			}
		}

		/// <summary>
		/// Each page is stamped with the account name, counted and saved, then the next page is
		/// requested with the marker.
		/// </summary>
		private void ImportListOfQueues(ListOfQueuesRestRequest request)
		{
			var response = Client.ListOfQueues(request);
			if (response.Queues.Count == 0)
			{
				return;
			}

			var data = new StorageData();
			foreach (var queue in response.Queues)
			{
				queue.StorageAccount = request.StorageAccountName;
				data.Queues.Add(queue);
			}

			_importedQueuesCount += response.Queues.Count;
			SaveData(data, Context.TempDir, Context.ImportFile);

			if (response.NextPageMarker != null)
			{
				request.NextPageMarker = response.NextPageMarker;
				ImportListOfQueues(request);
			}
		}

		public void ImportListOfTables(List<StorageAccount> storageAccounts)
		{
			foreach (var sa in storageAccounts)
			{
				ImportListOfTables(sa);
			}
			Context?.LogWriter?.WriteInfo(string.Format(Messages.Info.TablesImportSuccess, _importedTablesCount));
		}

		private void ImportListOfTables(StorageAccount sa)
		{
			try
			{
				var request = new ListOfTablesRestRequest(sa.Name, sa.AccountKey);
				ImportListOfTables(request);
			}
			catch (ImportException e)
			{
				Context?.LogWriter?.WriteError(string.Format(Messages.Error.TablesImportError, e.Message));
			}
		}

		/// <summary>
		/// Only the first response is read here; no page marker is followed, and its tables are
		/// counted and saved as one batch.
		/// </summary>
		private void ImportListOfTables(ListOfTablesRestRequest request)
		{
			var response = Client.ListOfTables(request);
			if (response.Tables.Count == 0)
			{
				return;
			}

			var data = new StorageData();
			foreach (var table in response.Tables)
			{
				table.StorageAccount = request.StorageAccountName;
				data.Tables.Add(table);
			}

			_importedTablesCount += response.Tables.Count;
			SaveData(data, Context.TempDir, Context.ImportFile);
		}

		public void ImportListOfShares(List<StorageAccount> storageAccounts)
		{
			foreach (var sa in storageAccounts)
			{
				ImportListOfShares(sa);
			}
			Context?.LogWriter?.WriteInfo(string.Format(Messages.Info.SharesImportSuccess, _importedSharesCount));
		}

		private void ImportListOfShares(StorageAccount sa)
		{
			try
			{
				var request = new ListOfSharesRestRequest(sa.Name, sa.AccountKey);
				ImportListOfShares(request);
			}
			catch (ImportException e)
			{
				Context?.LogWriter?.WriteError(string.Format(Messages.Error.SharesImportError, e.Message));
			}
		}

		/// <summary>
		/// Paging follows the same pattern as blobs, adding to _importedSharesCount for each saved
		/// page.
		/// </summary>
		private void ImportListOfShares(ListOfSharesRestRequest request)
		{
			var response = Client.ListOfShares(request);
			if (response.Shares.Count == 0)
			{
				return;
			}

			var data = new StorageData();
			foreach (var share in response.Shares)
			{
				share.StorageAccount = request.StorageAccountName;
				data.Shares.Add(share);
			}

			_importedSharesCount += response.Shares.Count;
			SaveData(data, Context.TempDir, Context.ImportFile);

			if (response.NextPageMarker != null)
			{
				request.NextPageMarker = response.NextPageMarker;
				ImportListOfShares(request);
			}
		}
	}
}
