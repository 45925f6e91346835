/*
 * String keys for the ADO extension live here: names of configuration and XML elements, the
 * assistant class and its database connection, assembly and handler class names, OAS and
 * response-process configuration keys, and property names of the assistant class. ADOExportFilter
 * holds the same text as ConfigName, so a lookup by either key gets the same entry.
 */
namespace Briritor.Extensions.AzureDevOpsInterface
{
    public class ADOConstants
    {
        public const string ConfigName = "AzureDevOpsConfig";

        public const string AuthXML = "OAuthAuthenticationInfo";

        public const string ImportSchemeXML = "AzureDevOpsImportScheme";

        public const string ClassAzureDevOpsAssistant = "AzureDevOps_Assistant";

        public const string AzureDevOps_DBConnection = "AzureDevOps_DBConnection";

        public const string ADOAssemblyName = "Briritor.Extensions.AzureDevOpsInterface";

        /// <summary>
        /// Unlike the export handler constant below, this value has no Briritor.Extensions prefix.
        /// </summary>
        public const string ADOAssemblyClass = "AzureDevOpsInterface.ADO_ADIF_ImportHandler";

        /// <summary>
        /// This text matches the namespace and name of the ADO_ADIF_ExportHandler class in this
        /// document.
        /// </summary>
        public const string ADOExportAssemblyClass = "Briritor.Extensions.AzureDevOpsInterface.ADO_ADIF_ExportHandler";

        public const string AzureDevOpsServerOAS = "AzureDevOpsServerOAS";

        public const string AzureDevOpsServicesOAS = "AzureDevOpsServicesOAS";

        public const string AzureDevOpsServicesRPConfig = "AzureDevOpsServicesRPConfig";

        public const string AzureDevOpsServerRPConfig = "AzureDevOpsServerRPConfig";

        public const string ADOExportFilter = "AzureDevOpsConfig";

        public const string AzureDevOps_Filter_Editor = "AzureDevOps_Filter_Editor";
    }

    /// <summary>
    /// Property names read from assistant objects; the design script handler reads Connection
    /// through GetStrValue.
    /// </summary>
    public class ADO_Assistant_Property
    {
        public const string Name = "Name";

        public const string Connection = "Connection";

        public const string Filter = "Filter";

        public const string Resources = "Resources";

        public const string DataConnection = "DataConnection";

        public const string EditDataConnection = "EditDataConnection";
    }
}
