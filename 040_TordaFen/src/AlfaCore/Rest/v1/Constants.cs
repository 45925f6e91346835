/*
 * Enums for version 1 of the REST interface: what a report returns, the REST error codes, and the
 * write operation requested.
 */
using QuanoLix;


namespace AlfaCore.Rest.v1
{
    /// <summary>
    /// Unspecified is zero, so an unset result type reads as Unspecified.
    /// </summary>
    public enum ReportResultType
    {
        Unspecified,
        References,
        Objects,
        DataSet
    }

    /// <summary>
    /// Codes are explicit, so reordering members leaves them unchanged; 900 to 929 cover request
    /// and data errors, 930 to 995 are unused, and 996 to 999 cover profile and access denials.
    /// </summary>
    public enum RestErrorCode
    {
        UNDEFINED = 900,
        SYSTEM = 901,
        SERVER_NOTREADY = 902,
        SESSION_EXPIRED = 903,
        LOGIN_REQUIRED = 904,
        INVALID_DB_CONNECTION = 905,
        METOD_UNDEFINED = 906,
        UNKNOWN_METOD = 907,
        PARAM_UNDEFINED = 908,
        INVALID_PARAM = 909,
        SQL_ERROR = 910,
        END_OF_FILE = 911,
        JSON_ERROR = 912,
        INVALID_OBJTYPE = 913,
        INVALID_OBJATTR = 914,
        UNIQUE_ATTR_UNDEFINED = 915,
        TEMP_CLASS = 916,
        INVALID_RELATION = 917,
        TEMP_ID_ERROR = 918,
        INSTANCE_NOT_FOUND = 919,
        INVALID_ACCESS = 920,
        MS_INIT_ERROR = 921,
        METHOD_FORBIDDEN = 922,
        EMPTY_RESULT = 923,
        INVALID_PROPERTY_VALUE = 924,
        REPORT_NOT_FOUND = 925,
        REPORT_NOT_ALLOWED = 926,
        INSTANCE_CREATE_NOT_ALLOWED = 927,
        INSTANCE_ACCESS_DENIED = 928,
        REST_API_V1_NOT_ENABLED = 929,

        PROFILE_NOT_DEFINED = 996,
        PROFILE_NOT_FOUND = 997,
        PROFILE_API_ACCESS_DENIED = 998,
        ACCESS_DENIED = 999
    }

    /// <summary>
    /// None is zero, the value when no write operation is set.
    /// </summary>
    public enum RestOperation
    {
        None,
        Create,
        Update,
        Delete
    }
}
