/*
 * A plain settable property bag holding what one import run needs: the target data connection
 * name, tenant, subscription and client credentials, a temp directory, the import file and an
 * optional log writer.
 */
using QuanoLix;

namespace Briritor.Extensions.AzureIntegration.Data
{
	public class ImportContext
	{
		public string DataConnectionName { get; set; }
		public string TenantId { get; set; }
		public string SubscriptionId { get; set; }
		public string ClientId { get; set; }
		public string ClientSecret { get; set; }
		public string TempDir { get; set; }
		public string ImportFile { get; set; }
		public IAlfaLogWriter LogWriter { get; set; }
	}
}
