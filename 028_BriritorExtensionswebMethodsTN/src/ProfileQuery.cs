/*
 * Models a paged partner profile query. ProfileQuery carries the page size, a query parameter and
 * the nested Query options, and it receives the matching Result rows plus a result count. Apart
 * from includeUnknown, every scalar here is a string, so a JSON number such as 20 for pageSize is
 * read in as the text "20" and written back out quoted.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.webMethodsTN
{
    public class Query
    {
        [Newtonsoft.Json.JsonProperty("Shows")]
        public string Shows { get; set; }
        [Newtonsoft.Json.JsonProperty("extFldShows")]
        public string extFldShows { get; set; }
        [Newtonsoft.Json.JsonProperty("ExtendedFields")]
        public string ExtendedFields { get; set; }
        [Newtonsoft.Json.JsonProperty("extFldsVisibleOnly")]
        public string extFldsVisibleOnly { get; set; }
        [Newtonsoft.Json.JsonProperty("includeUnknown")]
        public bool includeUnknown { get; set; }
    }
    public class Result
    {
        [Newtonsoft.Json.JsonProperty("PartnerID")]
        public string PartnerID { get; set; }
        [Newtonsoft.Json.JsonProperty("CorporationName")]
        public string CorporationName { get; set; }
        /// <summary>
        /// UnitName is typed object, so a null or non-string JSON value is accepted without a
        /// conversion error.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("UnitName")]
        public object UnitName { get; set; }
        [Newtonsoft.Json.JsonProperty("Status")]
        public string Status { get; set; }
    }

    public class ProfileQuery
    {
        [Newtonsoft.Json.JsonProperty("pageSize")]
        public string pageSize { get; set; }
        [Newtonsoft.Json.JsonProperty("queryparam")]
        public string queryparam { get; set; }
        [Newtonsoft.Json.JsonProperty("query")]
        public Query query { get; set; }
        [Newtonsoft.Json.JsonProperty("results")]
        public List<Result> results { get; set; }
        /// <summary>
        /// resultCount is filled separately from results, so nothing keeps it equal to
        /// results.Count.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("resultCount")]
        public string resultCount { get; set; }
    }

}
