/*
 * Shared constants for the Azure import. They cover request URL templates filled with
 * string.Format, translated info and error message templates, HTTP header names, and resource type
 * identifiers. The handler imports this class with using static, so it refers to the nested
 * classes such as Messages directly. The message strings are static readonly rather than const
 * because ExtensionsTr.Translate produces them at runtime. Each one is computed once when its
 * class is initialized and reused after that.
 */
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AzureIntegration
{
	/// <summary>
	/// Serves only as a container for the nested constant groups; nothing here holds state.
	/// </summary>
	internal class Constants
	{
		#region Request URLs
		/// <summary>
		/// Templates for string.Format. In every management template, {0} is the subscription ID,
		/// and each template pins its own api-version query parameter.
		/// </summary>
		internal class RequestUrls
		{
			/// <summary>
			/// {0} is the tenant whose token endpoint issues the access token.
			/// </summary>
			internal const string TokenEndpoint = "https://login.microsoftonline.com/{0}/oauth2/token";

			/// <summary>
			/// Lists across the whole subscription rather than per resource group, so one call per
			/// connection covers every group.
			/// </summary>
			internal const string ListOfVirtualNetworksInSubscription = "https://management.azure.com/subscriptions/{0}/providers/Microsoft.Network/virtualnetworks?api-version=2016-03-30";
			internal const string ListOfVirtualMachinesInSubscription = "https://management.azure.com/subscriptions/{0}/providers/Microsoft.Compute/virtualmachines?api-version=2016-04-30-preview";
			internal const string ListOfServersInSubscription = "https://management.azure.com/subscriptions/{0}/providers/Microsoft.Sql/servers?api-version=2014-04-01";
			/// <summary>
			/// {0} is the subscription, {1} the resource group and {2} the server name, so all
			/// three must be known from the server listing before databases can be requested.
			/// </summary>
			internal const string ListOfDatabasesInServer = "https://management.azure.com/subscriptions/{0}/resourceGroups/{1}/providers/Microsoft.Sql/servers/{2}/databases?api-version=2014-04-01";

			internal const string ListOfStorageAccountsInSubscription = "https://management.azure.com/subscriptions/{0}/providers/Microsoft.Storage/storageAccounts?api-version=2016-12-01";
			/// <summary>
			/// {0} subscription, {1} resource group, {2} account name. listKeys is an action that
			/// the Azure management API exposes as POST, not GET.
			/// </summary>
			internal const string ListOfStorageAccountKeys = "https://management.azure.com/subscriptions/{0}/resourceGroups/{1}/providers/Microsoft.Storage/storageAccounts/{2}/listKeys?api-version=2016-12-01";
			/// <summary>
			/// The storage templates target the account's own service hosts rather than the
			/// management API. Here {0} is the storage account name.
			/// </summary>
			internal const string ListOfContainersInStorageAccount = "https://{0}.blob.core.windows.net/";
			/// <summary>
			/// {1} is the container name, so blob listing needs both the account and a container
			/// already found.
			/// </summary>
			internal const string ListOfBlobsInContainer = "https://{0}.blob.core.windows.net/{1}";
			internal const string ListOfQueuesInStorageAccount = "https://{0}.queue.core.windows.net/";
			internal const string ListOfSharesInStorageAccount = "https://{0}.file.core.windows.net/";
			/// <summary>
			/// Unlike the blob, queue and file hosts, the table service lists tables under a Tables
			/// path rather than the root.
			/// </summary>
			internal const string ListOfTablesInStorageAccount = "https://{0}.table.core.windows.net/Tables";

			/// <summary>
			/// Subscription-wide list; {0} is the only placeholder.
			/// </summary>
			internal const string ListOfResourceGroups = "https://management.azure.com/subscriptions/{0}/resourcegroups?api-version=2016-09-01";

			internal const string ListOfDnsZones = "https://management.azure.com/subscriptions/{0}/providers/Microsoft.Network/dnszones?api-version=2016-04-01";

			internal const string ListOfRedisCaches = "https://management.azure.com/subscriptions/{0}/providers/Microsoft.Cache/Redis/?api-version=2016-04-01";

			/// <summary>
			/// {0} is the subscription; circuits are listed for the whole subscription.
			/// </summary>
			internal const string ListOfExpressRouteCircuits = "https://management.azure.com/subscriptions/{0}/providers/Microsoft.Network/expressRouteCircuits?api-version=2017-03-01";
		}
		#endregion

		#region Textual messages
		/// <summary>
		/// Split into Info for progress and success messages and Error for failure texts.
		/// </summary>
		internal class Messages
		{
			internal class Info
			{
				/// <summary>
				/// In the start and completion messages, {0} is the data connection's name, as the
				/// handler passes dataConnection.Name.
				/// </summary>
				internal static readonly string VirtualNetworksImportForDataConnectionStart = ExtensionsTr.Translate("Commencing virtual networks data import for connection {0}.", true);
				internal static readonly string DatabaseImportForDataConnectionStart = ExtensionsTr.Translate("Commencing database data import for connection {0}.", true);
				internal static readonly string StorageImportForDataConnectionStart = ExtensionsTr.Translate("Commencing storage data import for connection {0}.", true);
				internal static readonly string ResourceManagementImportForDataConnectionStart = ExtensionsTr.Translate("Commencing resource management data import for connection {0}.", true);
				internal static readonly string DnsImportForDataConnectionStart = ExtensionsTr.Translate("Commencing DNS data import for connection {0}.", true);
				internal static readonly string RedisCacheImportForDataConnectionStart = ExtensionsTr.Translate("Commencing Redis Cache data import for connection {0}.", true);
				internal static readonly string ExpressRouteImportForDataConnectionStart = ExtensionsTr.Translate("Commencing ExpressRoute data import for connection {0}.", true);

				internal static readonly string VirtualNetworksImportForDataConnectionCompleted = ExtensionsTr.Translate("Completed virtual networks data import for connection {0}.", true);
				internal static readonly string DatabaseImportForDataConnectionCompleted = ExtensionsTr.Translate("Completed database data import for connection {0}.", true);
				internal static readonly string StorageImportForDataConnectionCompleted = ExtensionsTr.Translate("Completed storage data import for connection {0}.", true);
				internal static readonly string ResourceManagementImportForDataConnectionCompleted = ExtensionsTr.Translate("Completed resource management data import for connection {0}.", true);
				internal static readonly string DnsImportForDataConnectionCompleted = ExtensionsTr.Translate("Completed DNS data import for connection {0}.", true);
				internal static readonly string RedisCachetImportForDataConnectionCompleted = ExtensionsTr.Translate("Completed Redis Cache data import for connection {0}.", true);
				internal static readonly string ExpressRouteImportForDataConnectionCompleted = ExtensionsTr.Translate("Completed ExpressRoute data import for connection {0}.", true);

				/// <summary>
				/// In the success messages, {0} is the number of items imported.
				/// </summary>
				internal static readonly string VirtualNetworksImportSuccess = ExtensionsTr.Translate("Data for {0} virtual networks were imported.", true);
				internal static readonly string SqlServersImportSuccess = ExtensionsTr.Translate("Data for {0} SQL servers were imported.", true);
				internal static readonly string SqlDatabasesImportSuccess = ExtensionsTr.Translate("Data for {0} SQL databases were imported.", true);
				internal static readonly string StorageAccountsImportSuccess = ExtensionsTr.Translate("Data for {0} storage accounts were imported.", true);
				internal static readonly string StorageContainersImportSuccess = ExtensionsTr.Translate("Data for {0} storage containers were imported.", true);
				internal static readonly string BlobsImportSuccess = ExtensionsTr.Translate("Data for {0} blobs were imported.", true);
				internal static readonly string QueuesImportSuccess = ExtensionsTr.Translate("Data for {0} queues were imported.", true);
				internal static readonly string TablesImportSuccess = ExtensionsTr.Translate("Data for {0} tables were imported.", true);
				internal static readonly string SharesImportSuccess = ExtensionsTr.Translate("Data for {0} shares were imported.", true);
				internal static readonly string ResourceGroupsImportSuccess = ExtensionsTr.Translate("Data for {0} resource groups were imported.", true);
				internal static readonly string DnsZonesImportSuccess = ExtensionsTr.Translate("Data for {0} DNS zones were imported.", true);
				internal static readonly string RedisCachesImportSuccess = ExtensionsTr.Translate("Data for {0} Redis Caches were imported.", true);
				internal static readonly string ExpressRouteCircuitsImportSuccess = ExtensionsTr.Translate("Data for {0} ExpressRoute circuits were imported.", true);

				/// <summary>
				/// {0} receives the connection names the scheme will run for.
				/// </summary>
				internal static readonly string AzureAdifImportAssistantComments = ExtensionsTr.Translate("This import scheme will be executed for the following connection(s): {0}", true);
				/// <summary>
				/// Fixed text with no placeholder.
				/// </summary>
				internal static readonly string AzureAdifImportAssistantLogoutMsg = ExtensionsTr.Translate("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed.", true);
			}

			internal class Error
			{
				/// <summary>
				/// In the import error messages, {0} is the error text of the failed step.
				/// </summary>
				internal static readonly string VirtualNetworksDataImportError = ExtensionsTr.Translate("Error occurred while attempting to import virtual networks' data: {0}", true);
				internal static readonly string SqlServersImportError = ExtensionsTr.Translate("Error occurred while attempting to import SQL server data: {0}", true);
				internal static readonly string SqlDatabasesImportError = ExtensionsTr.Translate("Error occurred while attempting to import SQL database data: {0}", true);
				internal static readonly string StorageAccountsImportError = ExtensionsTr.Translate("Error occurred while attempting to import storage accounts' data: {0}", true);
				internal static readonly string StorageAccountKeysImportError = ExtensionsTr.Translate("Error occurred while attempting to retrieve storage account keys: {0}", true);
				internal static readonly string StorageContainersImportError = ExtensionsTr.Translate("Error occurred while attempting to import storage containers' data: {0}", true);
				internal static readonly string BlobsImportError = ExtensionsTr.Translate("Error occurred while attempting to import blob data: {0}", true);
				internal static readonly string QueuesImportError = ExtensionsTr.Translate("Error occurred while attempting to import queues' data : {0}", true);
				internal static readonly string TablesImportError = ExtensionsTr.Translate("Error occurred while attempting to import tables' data: {0}", true);
				internal static readonly string SharesImportError = ExtensionsTr.Translate("Error occurred while attempting to import shares' data: {0}", true);
				internal static readonly string ResourceGroupsImportError = ExtensionsTr.Translate("Error occurred while attempting to import resource groups' data: {0}", true);
				internal static readonly string DnsZonesImportError = ExtensionsTr.Translate("Error occurred while attempting to import DNS zone data: {0}", true);
				internal static readonly string RedisCachesImportError = ExtensionsTr.Translate("Error occurred while attempting to import Redis Cache data: {0}", true);
				internal static readonly string ExpressRouteCircuitsImportError = ExtensionsTr.Translate("Error occurred while attempting to import ExpressRoute circuits' data: {0}", true);

				/// <summary>
				/// {0} is the name of the DataConnection element being looked up.
				/// </summary>
				internal static readonly string DataConnectionNotFound = ExtensionsTr.Translate("The configuration of the XML element DataConnection {0} was not found.", true);
				/// <summary>
				/// {0} is the server variable name and {1} the XML attribute that referenced it.
				/// </summary>
				internal static readonly string InvalidServerVariable = ExtensionsTr.Translate("Server variable {0} specified for XML attribute {1} in the XML object MSAzureConfig is not defined.", true);

				/// <summary>
				/// Fixed text with no placeholder; it introduces a batch of connection errors.
				/// </summary>
				internal static readonly string InvalidDataConnections = ExtensionsTr.Translate("Invalid configurations for the XML element DataConnection were found. No data will be imported. Please correct the errors and try again.", true);
				/// <summary>
				/// Ends with a colon because the individual errors for connection {0} follow it.
				/// </summary>
				internal static readonly string InvalidDataConnection = ExtensionsTr.Translate("The configuration of the XML element DataConnection {0} is not valid due to the following errors:", true);
				internal static readonly string InvalidDefaultProxyUrlFormat = ExtensionsTr.Translate("Proxy URL is incorrectly formatted for default proxy.", true);
				internal static readonly string InvalidAdditionalProxyUrlFormat = ExtensionsTr.Translate("Proxy URL is incorrectly formatted for additional proxy {0}.", true);
				internal static readonly string InvalidProxyName = ExtensionsTr.Translate("No proxy found with name {0}.", true);

				/// <summary>
				/// The first two HTTP texts are fixed; HttpGenericError carries the error detail in
				/// {0}.
				/// </summary>
				internal static readonly string HttpUnauthorizedError = ExtensionsTr.Translate("Access has been denied. Please check your user name and password and try again.", true);
				internal static readonly string HttpInternalServerError = ExtensionsTr.Translate("An internal server error has occurred.", true);
				internal static readonly string HttpGenericError = ExtensionsTr.Translate("An HTTP error has occurred: {0}", true);

				/// <summary>
				/// The handler writes this line first, then one XmlValidationErrorDetails line per
				/// schema error.
				/// </summary>
				internal static readonly string XmlValidationErrorIntro = ExtensionsTr.Translate("The following errors were found in the configuration file. Please correct the errors and try again.", true);
				/// <summary>
				/// {0} is the validator message, {1} the line number and {2} the position within
				/// that line.
				/// </summary>
				internal static readonly string XmlValidationErrorDetails = ExtensionsTr.Translate("{0} Line: {1}, Position: {2}", true);

				/// <summary>
				/// In the assistant error messages, {0} carries the error detail; the
				/// no-connections message is fixed text.
				/// </summary>
				internal static readonly string AzureAdifAssistantLoadError = ExtensionsTr.Translate("Error occurred while loading assistant: {0}", true);
				internal static readonly string AzureAdifAssistantNoDataConnections = ExtensionsTr.Translate("No connections have been found for the XML object MSAzureConfig.", true);
				internal static readonly string AzureAdifAssistantGetControlDataError = ExtensionsTr.Translate("Error occurred while getting control data: {0}", true);
				internal static readonly string AzureAdifAssistantImportEntriesCreationError = ExtensionsTr.Translate("Error occurred while creating import entries: {0}", true);
			}
		}
		#endregion

		#region Misc constants

		#region HttpHeaders
		/// <summary>
		/// Header names exactly as sent on the wire; the standard ones are matched
		/// case-insensitively by HTTP, the x-ms- ones are Azure-specific.
		/// </summary>
		internal class HttpHeaders
		{
			internal const string Accept = "Accept";
			internal const string Authorization = "Authorization";
			internal const string ContentEncoding = "Content-Encoding";
			internal const string ContentLanguage = "Content-Language";
			internal const string ContentLength = "Content-Length";
			internal const string ContentMD5 = "Content-MD5";
			internal const string ContentType = "Content-Type";
			internal const string Date = "Date";
			internal const string IfModifiedSince = "If-Modified-Since";
			internal const string IfMatch = "If-Match";
			internal const string IfNoneMatch = "If-None-Match";
			internal const string IfUnmodifiedSince = "If-Unmodified-Since";
			internal const string Range = "Range";
			/// <summary>
			/// x-ms-version and x-ms-date are request headers that the Azure Storage REST API
			/// reads.
			/// </summary>
			internal const string MSVersion = "x-ms-version";
			internal const string MSDate = "x-ms-date";
		}
		#endregion

		#region Azure resource types
		/// <summary>
		/// Plain string identifiers for resource kinds, compared as exact, case-sensitive strings
		/// in C# unless callers choose otherwise.
		/// </summary>
		internal class ResourceTypes
		{
			internal const string VirtualNetwork = "VirtualNetwork";
			internal const string SqlServer = "SqlServer";
			internal const string SqlDatabase = "SqlDatabase";
			internal const string StorageAccount = "StorageAccount";
			internal const string ResourceGroup = "ResourceGroup";
			internal const string DnsZone = "DnsZone";
			internal const string RedisCache = "RedisCache";
			internal const string ExpressRouteCircuit = "ExpressRouteCircuit";
            internal const string RouteFilter = "RouteFilter";
            internal const string RouteFilterRule = "RouteFilterRule";
		}
		#endregion

		#endregion
	}
}
