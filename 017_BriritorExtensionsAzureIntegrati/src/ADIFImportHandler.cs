/*
 * Imports Azure resource data for the host's ADIF import framework, with one public method per
 * resource area. Each method first builds an ImportConfig: the stored XML configuration is read,
 * checked against its schema, has server variables substituted, and is validated. The method then
 * loops over the selected data connections. For each connection it builds a fresh ImportContext
 * and has one resource-specific import manager make its calls in a fixed order. Schema errors
 * throw an AlfaDataGetterException before any connection is processed, and start and completion
 * messages are logged per connection when a log writer is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Schema;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.AzureIntegration.Data;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.ImportManagers;
using Briritor.Extensions.Helpers;
using static Briritor.Extensions.AzureIntegration.Constants;

namespace Briritor.Extensions.AzureIntegration
{
	[AlfaClass("ADIF_ImportHandler")]
	public class ADIFImportHandler : AlfaExecutable
	{
		#region Private constants
		/// <summary>
		/// Name of the XML object that CreateImportConfig loads; the same object is read again on
		/// every import call.
		/// </summary>
		private const string AZURE_CONFIG = "AzureConfig";
		#endregion

		#region Import methods
		/// <summary>
		/// aDir becomes the TempDir of every ImportContext built in this call, and the import set's
		/// ExecutionInstructions and ImportFile feed CreateImportConfig.
		/// </summary>
		[AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
		public void ImportVirtualNetworksData(ADIF_Import anImport, ADIF_XmlImportSet anImportSet, string aDir)
		{
			// The configuration is rebuilt and revalidated on every call, so each import method
			// sees the stored XML as it stands at that moment.
			ImportConfig importConfig = CreateImportConfig(aDir, anImportSet.ExecutionInstructions, anImportSet.ImportFile);
			var dataConnections = importConfig.GetSelectedDataConnections();

			// If no connections are selected, the loop body never runs and nothing is logged for
			// this resource area.
			foreach (var dataConnection in dataConnections)
			{
				// The null-conditional chain skips the message when the context or its log writer
				// is null.
				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.VirtualNetworksImportForDataConnectionStart, dataConnection.Name));

				// Each connection gets its own context carrying that connection's tenant,
				// subscription and client credentials, so managers never share credentials across
				// connections.
				var importContext = CreateImportContext(dataConnection, importConfig);
				var importManager = new VirtualNetworksImportManager(importContext);
				importManager.ImportListOfVirtualNetworks();

				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.VirtualNetworksImportForDataConnectionCompleted, dataConnection.Name));
			}
		}

		[AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
		public void ImportSqlDatabasesData(ADIF_Import anImport, ADIF_XmlImportSet anImportSet, string aDir)
		{
			ImportConfig importConfig = CreateImportConfig(aDir, anImportSet.ExecutionInstructions, anImportSet.ImportFile);
			var dataConnections = importConfig.GetSelectedDataConnections();

			foreach (var dataConnection in dataConnections)
			{
				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.DatabaseImportForDataConnectionStart, dataConnection.Name));

				var importContext = CreateImportContext(dataConnection, importConfig);
				var importManager = new SqlDatabasesImportManager(importContext);
				// Servers are imported first because the database listing template needs each
				// server's resource group and name, which come from this returned list.
				var serverList = importManager.ImportListOfServers();
				importManager.ImportListOfDatabases(serverList);

				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.DatabaseImportForDataConnectionCompleted, dataConnection.Name));
			}
		}

		[AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
		public void ImportStorageData(ADIF_Import anImport, ADIF_XmlImportSet anImportSet, string aDir)
		{
			ImportConfig importConfig = CreateImportConfig(aDir, anImportSet.ExecutionInstructions, anImportSet.ImportFile);
			var dataConnections = importConfig.GetSelectedDataConnections();

			foreach (var dataConnection in dataConnections)
			{
				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.StorageImportForDataConnectionStart, dataConnection.Name));

				var importContext = CreateImportContext(dataConnection, importConfig);
				var importManager = new StorageServicesImportManager(importContext);
				// The storage accounts list returned here drives every later step for this
				// connection.
				var storageAccounts = importManager.ImportListOfStorageAccounts();
				// Keys are fetched and saved right after the accounts and before any container,
				// blob, queue, table or share listing runs.
				importManager.GetAndSaveStorageAccountKeys(storageAccounts);
				// Containers are listed before blobs because ImportListOfBlobs takes both the
				// accounts and the containers found here.
				var containers = importManager.ImportListOfContainers(storageAccounts);
				importManager.ImportListOfBlobs(storageAccounts, containers);
				importManager.ImportListOfQueues(storageAccounts);
				importManager.ImportListOfTables(storageAccounts);
				importManager.ImportListOfShares(storageAccounts);

				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.StorageImportForDataConnectionCompleted, dataConnection.Name));
			}
		}

		[AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
		public void ImportResourceManagementData(ADIF_Import anImport, ADIF_XmlImportSet anImportSet, string aDir)
		{
			ImportConfig importConfig = CreateImportConfig(aDir, anImportSet.ExecutionInstructions, anImportSet.ImportFile);
			var dataConnections = importConfig.GetSelectedDataConnections();

			foreach (var dataConnection in dataConnections)
			{
				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.ResourceManagementImportForDataConnectionStart, dataConnection.Name));

				var importContext = CreateImportContext(dataConnection, importConfig);
				var importManager = new ResourceGroupsImportManager(importContext);
				importManager.ImportListOfResourceGroups();

				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.ResourceManagementImportForDataConnectionCompleted, dataConnection.Name));
			}
		}

		[AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
		public void ImportDnsData(ADIF_Import anImport, ADIF_XmlImportSet anImportSet, string aDir)
		{
			ImportConfig importConfig = CreateImportConfig(aDir, anImportSet.ExecutionInstructions, anImportSet.ImportFile);
			var dataConnections = importConfig.GetSelectedDataConnections();

			foreach (var dataConnection in dataConnections)
			{
				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.DnsImportForDataConnectionStart, dataConnection.Name));

				var importContext = CreateImportContext(dataConnection, importConfig);
				var importManager = new DnsImportManager(importContext);
				importManager.ImportListOfDnsZones();

				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.DnsImportForDataConnectionCompleted, dataConnection.Name));
			}
		}

		[AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
		public void ImportRedisCacheData(ADIF_Import anImport, ADIF_XmlImportSet anImportSet, string aDir)
		{
			ImportConfig importConfig = CreateImportConfig(aDir, anImportSet.ExecutionInstructions, anImportSet.ImportFile);
			var dataConnections = importConfig.GetSelectedDataConnections();

			foreach (var dataConnection in dataConnections)
			{
				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.RedisCacheImportForDataConnectionStart, dataConnection.Name));

				var importContext = CreateImportContext(dataConnection, importConfig);
				var importManager = new RedisCacheImportManager(importContext);
				importManager.ImportListOfRedisCaches();

				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.RedisCachetImportForDataConnectionCompleted, dataConnection.Name));
			}
		}

		[AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
		public void ImportExpressRouteData(ADIF_Import anImport, ADIF_XmlImportSet anImportSet, string aDir)
		{
			ImportConfig importConfig = CreateImportConfig(aDir, anImportSet.ExecutionInstructions, anImportSet.ImportFile);
			var dataConnections = importConfig.GetSelectedDataConnections();

			foreach (var dataConnection in dataConnections)
			{
				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.ExpressRouteImportForDataConnectionStart, dataConnection.Name));

				var importContext = CreateImportContext(dataConnection, importConfig);
				var importManager = new ExpressRouteImportManager(importContext);
				importManager.ImportListOfExpressRouteCircuits();

				Cntx?.LogWriter?.WriteInfo(string.Format(Messages.Info.ExpressRouteImportForDataConnectionCompleted, dataConnection.Name));
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Steps run in a fixed order: load the XML object, validate its schema, substitute server
		/// variables, split the instructions, then validate the assembled config.
		/// </summary>
		private ImportConfig CreateImportConfig(string alfaTempDirPath, string execInstructions, string importFile)
		{
			var config = Helpers.CommonUtils.GetXmlObject(Cntx, AZURE_CONFIG);
			ValidateConfigAgainstXsd(config);

			var invalidServerVars = new List<string>();
            // invalidServerVars starts empty and is handed both to the substitution call and to
            // ImportConfig, so any names collected during substitution reach the config's own
            // validation.
            var configWithSubstitutedVars = AlfaUtils.ApplyServerVarsToXmlObject(Cntx.ModelSource, config, invalidServerVars, false);

			var execInstructionsList = new List<string>();
			if (!string.IsNullOrEmpty(execInstructions))
			{
				// All spaces are stripped, including inner ones, before splitting on commas: "
				// vnetA, vnetB " gives ["vnetA", "vnetB"], while "a,,b" keeps an empty middle
				// entry. A null or empty value leaves the list empty.
				execInstructionsList = execInstructions.Replace(" ", string.Empty).Split(',').ToList();
			}

			var importConfig = new ImportConfig(configWithSubstitutedVars, execInstructionsList, invalidServerVars, alfaTempDirPath, importFile);
			// Validation happens here, so callers receive only a config that has passed
			// ImportConfig.Validate.
			importConfig.Validate();

			return importConfig;
		}

		/// <summary>
		/// Only messages with Error severity are collected, so schema warnings never block the
		/// import. A malformed document raising XmlException is rewrapped as
		/// AlfaDataGetterException with the combined messages of the exception chain.
		/// </summary>
		private void ValidateConfigAgainstXsd(AlfaXmlObject config)
		{
			try
			{
				var errors = new List<string>();
				XmlHelper.ValidateXmlAgainstXsd(config.XmlDef, config.XmlXsd, (o, a) =>
				{
					if (a.Severity == XmlSeverityType.Error)
					{
						errors.Add(string.Format(Messages.Error.XmlValidationErrorDetails, a.Message, a.Exception.LineNumber, a.Exception.LinePosition));
					}
				});

				if (errors.Count > 0)
				{
					// This throws AlfaDataGetterException from inside the try block; the catch
					// below handles only XmlException, so that exception passes through unchanged.
					HandleConfigValidationErrors(errors);
				}
			}
			catch (System.Xml.XmlException e)
			{
				throw new AlfaDataGetterException(e.GetCombinedMessageFromAllExceptions());
			}
		}

		/// <summary>
		/// Always throws. The message is the intro line followed by one line per error, in the
		/// order the validator reported them.
		/// </summary>
		private void HandleConfigValidationErrors(List<string> errors)
		{
			var sb = new StringBuilder();
			sb.AppendLine(Messages.Error.XmlValidationErrorIntro);
			foreach (var e in errors)
			{
				sb.AppendLine(e);
			}

			throw new AlfaDataGetterException(sb.ToString());
		}

		/// <summary>
		/// Copies the connection's identity and credentials together with the config's temp
		/// directory, import file and the log writer, giving each import manager all it needs for
		/// one connection.
		/// </summary>
		private ImportContext CreateImportContext(DataConnection dc, ImportConfig config)
		{
			return new ImportContext
			{
				DataConnectionName = dc.Name,
				TenantId = dc.TenantId,
				SubscriptionId = dc.SubscriptionId,
				ClientId = dc.ClientId,
				ClientSecret = dc.ClientSecret,
				TempDir = config.AlfaTempDir,
				ImportFile = config.ImportFile,
				LogWriter = Cntx.LogWriter
			};
		}
		#endregion
	}
}
