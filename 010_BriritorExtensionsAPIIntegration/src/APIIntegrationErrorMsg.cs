/*
 * Holds the user-facing status and error messages as static readonly strings, each passed through
 * ExtensionsTr.Translate. Because they are static readonly fields set by the type initializer,
 * each translation runs once, on first use of the class. The resulting text then stays fixed for
 * the life of the application domain, so a later change in the translation source does not reach
 * these fields. Messages with {0} or {1} are composite-format templates that callers fill with
 * string.Format. The rest are used as they are.
 */
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIIntegration
{
    public class APIIntegrationErrorMsg
    {
        /// <summary>
        /// Each field's value is fixed by its initializer, so there is no way to change a message
        /// at run time. Changes must go into the source text or into the translations that
        /// Translate looks up.
        /// </summary>
        public static readonly string SyncCompleted = ExtensionsTr.Translate("GAI response has been processed.", false);
        public static readonly string ExportCompleted = ExtensionsTr.Translate("GAI export completed.", false);
        public static readonly string NoResponseMap = ExtensionsTr.Translate("Response mapping is not defined.", false);
        public static readonly string NoResponse = ExtensionsTr.Translate("No response to process.", false);
        public static readonly string NoActiveDBCon = ExtensionsTr.Translate("Selected database connection '{0}' doesn't exist.", false);
        public static readonly string NoOpenAPIDocuments = ExtensionsTr.Translate("The provided OpenAPI specification document '{0}' doesn't exist.", false);
        /// <summary>
        /// Takes two format arguments, {0} and {1}. string.Format throws FormatException if the
        /// template has an index higher than the number of arguments supplied, so both values must
        /// be passed.
        /// </summary>
        public static readonly string HttpError = ExtensionsTr.Translate("Response: {0} {1}", false);
        public static readonly string NoOperation = ExtensionsTr.Translate("The selected operation is not defined in OAS.", false);
        public static readonly string ProvideOperation = ExtensionsTr.Translate("Provide valid operation to proceed further.", false);
        public static readonly string NoResource = ExtensionsTr.Translate("The selected resource is not defined in OAS.", false);
        public static readonly string SelectResource = ExtensionsTr.Translate("Select the valid resource.", false);
        public static readonly string ImportError = ExtensionsTr.Translate("Error on importing resource '{0}'.", false);
        public static readonly string ProcessError = ExtensionsTr.Translate("Error occurred processing the resource '{0}'.", false);
        public static readonly string SelectInputType = ExtensionsTr.Translate("Select the valid input type.", false);
        public static readonly string HttpErrorDetails = ExtensionsTr.Translate("Error Message: {0}", false);
        public static readonly string NoDBCon = ExtensionsTr.Translate("Select the Generic API Integration database connection first to proceed further.", false);
        /// <summary>
        /// The text names GenericAPIIntegrationConfig, the same value as
        /// APIIntegrationConstants.ConfigName. If one is renamed, the other should be kept in line
        /// so the message still points at the right configuration.
        /// </summary>
        public static readonly string NoCon = ExtensionsTr.Translate("There is no generic API integration connection defined in GenericAPIIntegrationConfig XML", false);
        public static readonly string NoAuthCode = ExtensionsTr.Translate("Provide valid authorization code to get new access token.", false);
        public static readonly string TokenExpired = ExtensionsTr.Translate("OAuth 2.0 access token expired.", false);
        public static readonly string TokenRefreshRequest = ExtensionsTr.Translate("Started new token refresh request.", false);
        public static readonly string NoRefreshToken = ExtensionsTr.Translate("Invalid refresh token.", false);
        public static readonly string TokenRefresh = ExtensionsTr.Translate("Token refreshed successfully.", false);
        public static readonly string TokenRequest = ExtensionsTr.Translate("Token request successful.", false);

        /// <summary>
        /// These four count messages each take a single {0} argument. For example,
        /// string.Format(CreatedObjects, 3) yields the translated template with 3 put in place of
        /// the placeholder.
        /// </summary>
        public static readonly string CreatedObjects = ExtensionsTr.Translate("Number of objects created through GAI: {0}", false);
        public static readonly string UpdatedObjects = ExtensionsTr.Translate("Number of objects updated through GAI: {0}", false);
        public static readonly string DeletedObjects = ExtensionsTr.Translate("Number of objects deleted through GAI: {0}", false);
        public static readonly string ProcessedObjects = ExtensionsTr.Translate("Number of objects processed in Briritor: {0}", false);
        public static readonly string ExportStarted = ExtensionsTr.Translate("GAI export started.", false);
        public static readonly string ImportStarted = ExtensionsTr.Translate("GAI import started.", false);
        public static readonly string ImportCompleted = ExtensionsTr.Translate("GAI import completed.", false);
        public static readonly string Mandatory = ExtensionsTr.Translate("Define the mandatory fields.", false);
        public static readonly string NoInput = ExtensionsTr.Translate("Provide valid OpenAPI Specification file.", false);
        /// <summary>
        /// The supported version is written into the message text itself, so if the accepted
        /// OpenAPI version range changes, this string and its translations have to be changed with
        /// it.
        /// </summary>
        public static readonly string InvalidVersion = ExtensionsTr.Translate("Invalid OpenAPI version. Supported versions are those that match OpenAPI: 3.0.n", false);
        public static readonly string NoOperationDefined = ExtensionsTr.Translate("Provide the operation first to proceed further.", false);
        public static readonly string NoResourceBundleItem = ExtensionsTr.Translate("Resource bundle item not available.", false);
        public static readonly string NoResourceBundle = ExtensionsTr.Translate("Selected database connection does not have a valid resource bundle.", false);
        public static readonly string InvalidReference = ExtensionsTr.Translate("Invalid object reference '{0}'.", false);
        public static readonly string InvalidOpId = ExtensionsTr.Translate("Operations must have unique operationIds. The provided operation id already exist in OAS.", false);
        /// <summary>
        /// The supported content type is not part of the text and must be given as the {0}
        /// argument.
        /// </summary>
        public static readonly string InvalidContentType = ExtensionsTr.Translate("Selected operation has invalid content type. Supported content type is '{0}'", false);
        public static readonly string InvalidSchema = ExtensionsTr.Translate("Please provide valid success response schema.", false);




    }
}
