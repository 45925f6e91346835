/*
 * Describes the JSON for a transaction search and its paged results. A QueryFilterRequest carries
 * the date range, locale, paging values and a list of Field filters, and each Field holds its own
 * Criterion list. A QueryResult echoes those request values and adds QueryInput, QueryOutput, the
 * returned columns and Page rows, plus a SvcResponse with info and error messages. Every scalar
 * here is a string, so values such as pageNumber or isOrQuery go out as whatever text the caller
 * sets.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.webMethodsTN
{
    public class Criterion
    {
        /// <summary>
        /// The JSON key is "operator", which is a C# keyword, so the property takes another name
        /// and the attribute restores the key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("operator")]
        public string operatorcondition { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string value { get; set; }
    }

    public class Field
    {
        [Newtonsoft.Json.JsonProperty("fieldName")]
        public string fieldName { get; set; }

        /// <summary>
        /// Each Field carries its own isOrQuery string next to its criteria, separate from the
        /// request-level isOrQuery further down.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isOrQuery")]
        public string isOrQuery { get; set; }

        [Newtonsoft.Json.JsonProperty("criteria")]
        public List<Criterion> criteria { get; set; }
    }

    public class QueryFilterRequest
    {
        [Newtonsoft.Json.JsonProperty("queryId")]
        public string queryId { get; set; }

        [Newtonsoft.Json.JsonProperty("pageNumber")]
        public string pageNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("startDate")]
        public string startDate { get; set; }

        [Newtonsoft.Json.JsonProperty("endDate")]
        public string endDate { get; set; }

        [Newtonsoft.Json.JsonProperty("locale")]
        public string locale { get; set; }

        /// <summary>
        /// No NullValueHandling is set, so an unset queryIdToCancel, like every other null here, is
        /// still written as a JSON null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("queryIdToCancel")]
        public string queryIdToCancel { get; set; }

        [Newtonsoft.Json.JsonProperty("pageSize")]
        public string pageSize { get; set; }

        [Newtonsoft.Json.JsonProperty("fields")]
        public List<Field> fields { get; set; }

        [Newtonsoft.Json.JsonProperty("isOrQuery")]
        public string isOrQuery { get; set; }
    }
    public class SortOrder
    {
        [Newtonsoft.Json.JsonProperty("columnName")]
        public string columnName {  get; set; }
        [Newtonsoft.Json.JsonProperty("isAscending")]
        public string isAscending { get; set; }
    }

    public class QueryInput
    {
        [Newtonsoft.Json.JsonProperty("queryId")]
        public string queryId { get; set; }

        [Newtonsoft.Json.JsonProperty("sortOrder")]
        public List<SortOrder> sortOrder { get; set; }

        [Newtonsoft.Json.JsonProperty("resultSetColumns")]
        public List<string> resultSetColumns { get; set; }
    }
    public class QueryOutput
    {
        [Newtonsoft.Json.JsonProperty("queryId")]
        public string queryId { get; set; }

        [Newtonsoft.Json.JsonProperty("resultCount")]
        public string resultCount { get; set; }
    }

    public class Page
    {
        [Newtonsoft.Json.JsonProperty("rowData")]
        public List<string> rowData { get; set; }
    }

    public class Info
    {
        [Newtonsoft.Json.JsonProperty("key")]
        public string key { get; set; }

        [Newtonsoft.Json.JsonProperty("message")]
        public string message { get; set; }
    }

    public class Error
    {
        [Newtonsoft.Json.JsonProperty("key")]
        public string key { get; set; }

        [Newtonsoft.Json.JsonProperty("message")]
        public string message { get; set; }

        [Newtonsoft.Json.JsonProperty("stack")]
        public string stack { get; set; }
    }

    public class SvcResponse
    {
        /// <summary>
        /// info and error stay null when the response omits them, so check both for null before
        /// counting or reading messages.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("info")]
        public List<Info> info { get; set; }

        [Newtonsoft.Json.JsonProperty("error")]
        public List<Error> error { get; set; }
    }

    /// <summary>
    /// pageNumber, startDate, endDate, locale, queryIdToCancel and pageSize repeat the keys of
    /// QueryFilterRequest. queryId appears here and also inside queryInput and queryOutput, and
    /// each copy is read independently.
    /// </summary>
    public class QueryResult
    {
        [Newtonsoft.Json.JsonProperty("queryInput")]
        public QueryInput queryInput { get; set; }

        [Newtonsoft.Json.JsonProperty("queryOutput")]
        public QueryOutput queryOutput { get; set; }

        [Newtonsoft.Json.JsonProperty("svcResponse")]
        public SvcResponse svcResponse { get; set; }

        [Newtonsoft.Json.JsonProperty("queryType")]
        public string queryType { get; set; }

        [Newtonsoft.Json.JsonProperty("queryId")]
        public string queryId { get; set; }

        /// <summary>
        /// page is a list of Page objects, each with its own rowData string list, and columns is a
        /// separate list. Nothing in these classes ties row entries to column positions or checks
        /// that their lengths agree.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("page")]
        public List<Page> page { get; set; }

        [Newtonsoft.Json.JsonProperty("columns")]
        public List<string> columns { get; set; }

        [Newtonsoft.Json.JsonProperty("threadRunning")]
        public string threadRunning { get; set; }

        [Newtonsoft.Json.JsonProperty("rowsRead")]
        public string rowsRead { get; set; }

        [Newtonsoft.Json.JsonProperty("pageNumber")]
        public string pageNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("startDate")]
        public string startDate { get; set; }

        [Newtonsoft.Json.JsonProperty("endDate")]
        public string endDate { get; set; }

        [Newtonsoft.Json.JsonProperty("locale")]
        public string locale { get; set; }

        [Newtonsoft.Json.JsonProperty("queryIdToCancel")]
        public string queryIdToCancel { get; set; }

        [Newtonsoft.Json.JsonProperty("pageSize")]
        public string pageSize { get; set; }
    }


}
