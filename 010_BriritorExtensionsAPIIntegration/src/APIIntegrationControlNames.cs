/*
 * Holds the IDs of UI controls as constants, so lookups by ID use one shared spelling and are
 * checked at compile time rather than repeated as literals. Nearly every value equals its
 * constant's own name.
 */
namespace Briritor.Extensions.APIIntegration
{
    public class APIIntegrationControlNames
    {
        public const string cbPaging = "cbPaging";
        public const string cbSelectedResources = "cbSelectedResources";
        public const string cbInputType = "cbInputType";
        public const string cbReport = "cbReport";
        public const string pValues = "pValues";
        public const string cbClass = "cbClass";
        /// <summary>
        /// The only entry whose value differs from its name, so code that reads the
        /// processing-message control must use this constant rather than the name text.
        /// </summary>
        public const string MESSAGECONTROL = "htmProcessingMessage";
        public const string cbDBConnection = "cbDBConnection";
        public const string mResult = "mResult";

        public const string eAuthCode = "eAuthCode";
        public const string stClientId = "stClientId";
        public const string stAccessToken = "stAccessToken";
        public const string pOuter = "pOuter";
        public const string btnGetToken = "btnGetToken";
        public const string btnRefreshToken = "btnRefreshToken";
        /// <summary>
        /// The same text is also passed as a property key to GetStrValue in
        /// GAIConfig.GetAuthentication, where it appears as a separate literal. A rename here does
        /// not carry over there.
        /// </summary>
        public const string OAuth2RefreshToken = "OAuth2RefreshToken";

        // Connection Controls
        public const string stName = "stName";
        public const string eName = "eName";
        public const string cbPath = "cbPath";
        public const string fsOAS = "fsOAS";
        public const string cbTags = "cbTags";
        public const string editDataConnection = "editDataConnection";

        // Auth mode controls
        public const string eEName = "eEName";

        // PARAMETER CONTROLS
        public const string cbOperation = "cbOperation";
        public const string cbSchema = "cbSchema";
        public const string eField = "eField";
        public const string ePath = "ePath";
        public const string cbFrom = "cbFrom";
        public const string cbDataType = "cbDataType";
        public const string PResMap = "PResMap";


    }
}
