/*
 * Holds the string literals for calls to a REST interface: query-parameter names, resource paths
 * under a shared root, the JSON content type, HTTP method names and header names. All are
 * compile-time constants, so they can also serve as switch case labels.
 */
namespace Briritor.Extensions.CentraSiteInterface.Common
{
    public static class CSAPI_Assets_URLParams
    {
        public const string assetType = "assetType";
        public const string attributeName = "attributeName";
        public const string attributeValue = "attributeValue";
        public const string association = "association";
        public const string excludeState = "excludeState";
        public const string operation = "operation";
        public const string userKey = "userKey";
        public const string orgKey = "orgKey";
    }
    public static class CentraSiteURL
    {
        /// <summary>
        /// Starts and ends with a slash while the ResourceURL paths have no leading slash, so
        /// appending one gives, for example, "/CentraSite/api/assets" with no doubled separator.
        /// </summary>
        public const string ResourcePath = "/CentraSite/";
        public static class ResourceURL
        {
            public const string assets = "api/assets";
            public const string searchAssets = "api/assets/search";
            /// <summary>
            /// The {key} segment is a literal placeholder that has to be replaced with a real key
            /// before the path is requested; the same holds for the other {key} paths.
            /// </summary>
            public const string searchAssetByKey = "api/assets/{key}";

            public const string organizations = "api/organizations";
            public const string searchOrganizationByKey = "api/organizations/{key}";

            public const string users = "api/users";
            public const string searchUsers = "api/users/search";
            public const string searchUsersBy = "api/users/{key}";
            public const string usersProvidingOrganizatios = "api/users/providingOrganizations";
            public const string locales = "api/locales";
        }
    }

    public static class ContentType
    {
        public const string ApplicationJson = "application/json";
    }
    public static class HTTPMethods
    {
        public const string GET = "GET";
        public const string POST = "POST";
        public const string PUT = "PUT";
        public const string DELETE = "DELETE";
    }
    public static class HeaderFields
    {
        public const string Authorization = "Authorization";
        public const string XTotalCount = "X-Total-Count";
    }
}
