/*
 * Version 2 REST enums: report result types including Generic, HTTP methods, and authentication
 * kinds.
 */
namespace AlfaCore.Rest.v2
{
    public enum ReportResultType
    {
        Unspecified,
        References,
        Objects,
        DataSet,
        Generic
    }

    public enum RestMethodTypes
    {
        GET,
        POST,
        PUT,
        DELETE,
        PATCH
    }

    public enum RestAuthTypes
    {
        Unspecified,
        Basic,
        Token,
        OAuth
    }
}
