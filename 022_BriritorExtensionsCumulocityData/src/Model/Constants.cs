/*
 * Names the fixed strings and numbers shared across the extension. These are view column keys,
 * HTTP verbs, managed-object property names, filter kinds, and the inventory REST path, query
 * parameters, paging limits and header names.
 */
using System;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    #region REST API Fields
    /// <summary>
    /// Keys of the two view columns where the assistant handler keeps the chosen connection and the
    /// chosen data connections.
    /// </summary>
    public static class Cumulocity_DBConnection_Columns
    {
        public const string Connection = "Connection";
        public const string DataConnections = "DataConnections";
    }
    public static class HTTPMethods
    {
        public const string GET = "GET";
        public const string POST = "POST";
        public const string PUT = "PUT";
        public const string DELETE = "DELETE";
    }

    /// <summary>
    /// Property names of a managed object; dataConnection and connection match the fields
    /// ConvertXmlToTable sets on each Property.
    /// </summary>
    public static class ManagedObjectProperties
    {
        public const string id = "id";
        public const string name = "name";
        public const string type = "type";
        public const string owner = "owner";
        public const string lastUpdated = "lastUpdated";
        public const string creationTime = "creationTime";

        public const string dataConnection = "dataConnection";
        public const string connection = "connection";

        public const string assetParents = "assetParents";
        public const string deviceParents = "deviceParents";
        public const string childAssets = "childAssets";
        public const string childDevices = "childDevices";

        public const string c8y_Software = "c8y_Software";
        public const string c8y_Firmware = "c8y_Firmware";
        public const string c8y_Hardware = "c8y_Hardware";
        public const string self = "self";
        public const string c8y_ui = "c8y_ui";
    }

    /// <summary>
    /// Each value selects one clause form in GetInventoryFilterQuery: has(...) for fragmentType,
    /// type eq for type, and bygroupid for group.
    /// </summary>
    public enum FilterTypeValues
    {
        fragmentType,
        type,
        group
    }

    public static class ContentType
    {
        /// <summary>
        /// Content-Type: application/json
        /// </summary>
        public const string ApplicationJson = "application/json";
    }

    public static class InventoryAPI
    {
        /// <summary>
        /// Ends with a question mark, ready for a query string to follow.
        /// </summary>
        public const string resourceURL = "/inventory/managedObjects?";

        public const string withParents = "withParents";
        public const string fragmentType = "fragmentType";
        /// <summary>
        /// Sent as the fragmentType value in GetAllGroups, so only managed objects with this
        /// fragment are requested.
        /// </summary>
        public const string fragmentGroup = "c8y_IsDeviceGroup";
        public const string group = "group";
        public const string type = "type";
        public const string query = "query";
        public const string root = "managedObjects";
    }

    public static class c8yRESTAPI
    {
        /// <summary>
        /// Query parameter names; GetAllGroups fills pageSize from the client's own setting rather
        /// than from these default values.
        /// </summary>
        public const string pageSize = "pageSize";
        public const Int32 maxPageSize = 2000;
        public const string withTotalPages = "withTotalPages";
        public const Int32 defaultPageSize = 2000;
        public const string currentPage = "currentPage";
    }

    public static class HeaderFields
    {
        public const string Authorization = "Authorization";
        public const string XTotalCount = "X-Total-Count";
    }

    #endregion
}
