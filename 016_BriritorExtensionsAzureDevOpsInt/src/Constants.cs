/*
 * Collects the string keys and messages that the Azure DevOps extension shares across its code:
 * dialog control names, resource and operation keys, property names and user-facing messages. The
 * message texts are translated through Helpers.ExtensionsTr when their class is first initialized.
 * All other classes hold compile-time constants that callers use as keys or compare against.
 */
namespace Briritor.Extensions.AzureDevOpsInterface
{
    /// <summary>
    /// The values are the control names themselves, and each constant's value matches its
    /// identifier except MESSAGECONTROL, whose value is htmProcessingMessage.
    /// </summary>
    public class ADOControlNames
    {
        public const string stClientId = "stClientId";
        public const string stAccessToken = "stAccessToken";
        public const string pOuter = "pOuter";
        public const string eAuthCode = "eAuthCode";
        public const string btnGetToken = "btnGetToken";
        public const string btnRefreshToken = "btnRefreshToken";
        public const string OAuth2RefreshToken = "OAuth2RefreshToken";
        public const string mResult = "mResult";
        public const string cbDBConnection = "cbDBConnection";
        public const string MESSAGECONTROL = "htmProcessingMessage";
        public const string cbInputType = "cbInputType";
        public const string cbReport = "cbReport";
        public const string cbSelectedResources = "cbSelectedResources";
        public const string cbClass = "cbClass";
    }

    /// <summary>
    /// The messages are static readonly rather than const because Translate runs at runtime. The
    /// static initializer calls it once per message, so each text stays in whatever language is
    /// active when the class is first touched and is not translated again later.
    /// </summary>
    public class ADOErrorMsg
    {
        public static readonly string TokenExpired = Helpers.ExtensionsTr.Translate("OAuth 2.0 access token expired.");
        public static readonly string TokenRefreshRequest = Helpers.ExtensionsTr.Translate("Started new token refresh request.");
        public static readonly string NoRefreshToken = Helpers.ExtensionsTr.Translate("Invalid refresh token.");
        public static readonly string TokenRefresh = Helpers.ExtensionsTr.Translate("Token refreshed successfully.");
        public static readonly string TokenRequest = Helpers.ExtensionsTr.Translate("Token request successful.");
        public static readonly string NoAuthCode = Helpers.ExtensionsTr.Translate("Provide valid authorization code to get new access token.");
        public static readonly string NoDBCon = Helpers.ExtensionsTr.Translate("Select the Azure DevOps database connection first to proceed further.");
        /// <summary>
        /// Entries containing {0} are composite format strings that callers fill, for example
        /// formatting NoActiveDBCon with Prod gives "Selected database connection 'Prod' doesn't
        /// exist." when the text is left untranslated.
        /// </summary>
        public static readonly string NoActiveDBCon = Helpers.ExtensionsTr.Translate("Selected database connection '{0}' doesn't exist.");
        public static readonly string XmlParse = Helpers.ExtensionsTr.Translate("Error while parsing the XML object '{0}'");
        public static readonly string InvalidImportScheme = Helpers.ExtensionsTr.Translate("The import scheme with the reference '{0}' does not exist.");
        public static readonly string HttpErrorDetails = Helpers.ExtensionsTr.Translate("Error Message: {0}");
        public static readonly string NoResource = Helpers.ExtensionsTr.Translate("Select the resource and report to map response");
        public static readonly string ExportCompleted = Helpers.ExtensionsTr.Translate("ADO export completed.");
        public static readonly string ExportStarted = Helpers.ExtensionsTr.Translate("ADO export strated.");
        public static readonly string SyncCompleted = Helpers.ExtensionsTr.Translate("ADO response has been processed.");
        public static readonly string SyncStarted = Helpers.ExtensionsTr.Translate("Processing ADO response.");
        public static readonly string NoResponse = Helpers.ExtensionsTr.Translate("No response to process.");
        public static readonly string NoResponseMap = Helpers.ExtensionsTr.Translate("Response mapping is not defined.");
        public static readonly string CreatedObjects = Helpers.ExtensionsTr.Translate("Number of objects created in ADO: {0}");
        public static readonly string UpdatedObjects = Helpers.ExtensionsTr.Translate("Number of objects updated in ADO: {0}");
        public static readonly string ProcessedObjects = Helpers.ExtensionsTr.Translate("Number of objects processed in Briritor: {0}");
    }

    public class ADOExtensionProperties
    {
        /// <summary>
        /// As a const, this key is inlined into callers at compile time, so callers in other
        /// assemblies must be rebuilt if it changes.
        /// </summary>
        public const string Visible = "x-visible";
    }

    /// <summary>
    /// Resource keys are kept as plain strings, and the List entries sit beside the single-item
    /// WorkItem and Project keys. DataSetManager imports these constants with using static.
    /// </summary>
    public class ADOResources
    {
        public const string WorkItemList = "WorkItemList";
        public const string WorkItemTracking = "WorkItemTracking";
        public const string WorkItem = "WorkItem";
        public const string ProjectList = "ProjectList";
        public const string Project = "Project";
    }

    /// <summary>
    /// Work items have both a create and an update operation, while projects have only an update.
    /// </summary>
    public class ADOOperations
    {
        public const string CreateWorkItem = "CreateWorkItem";
        public const string UpdateWorkItem = "UpdateWorkItem";
        public const string UpdateProject = "UpdateProject";
    }
    public class ADOProperties
    {
        /// <summary>
        /// Property names are case sensitive; the two JSON fields are camel case while the Briritor
        /// identifier is not.
        /// </summary>
        public const string BriritorID = "BriritorID";
        public const string Name = "name";
        public const string ProjectId = "projectId";
    }
}
