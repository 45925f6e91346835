/*
 * Newtonsoft.Json attributes map these properties to JSON keys. The request groups a folder, file
 * names, a time range, service filters, comparison operators, a record limit and three name lists,
 * each null until set.
 */
using Newtonsoft.Json;

namespace Briritor.Extensions.webMethodsIS
{
    using System.Collections.Generic;

    public class QueryFilterRequest
    {
        [JsonProperty("folderName")]
        public string folderName { get; set; }

        /// <summary>
        /// A single file name held as one string, separate from the listofFiles list.
        /// </summary>
        [JsonProperty("listofFiles_singlet")]
        public string listofFiles_singlet { get; set; }

        [JsonProperty("listofFiles")]
        public List<string> listofFiles { get; set; }

        [JsonProperty("startTime")]
        public string startTime { get; set; }

        [JsonProperty("endTime")]
        public string endTime { get; set; }

        [JsonProperty("serviceFilter")]
        public List<string> serviceFilter { get; set; }

        /// <summary>
        /// Here the operator is a list, unlike the single string in GetStats and GetErrorLogs.
        /// </summary>
        [JsonProperty("comparisonOperator")]
        public List<string> comparisonOperator { get; set; }

        /// <summary>
        /// The property name differs from its JSON key: it reads and writes numLines.
        /// </summary>
        [JsonProperty("numLines")]
        public string noOfRecords { get; set; }

        [JsonProperty("serviceList")]
        public List<string> serviceList { get; set; }

        [JsonProperty("connList")]
        public List<string> connList { get; set; }

        /// <summary>
        /// The JSON key is spelled adptserviceList, with a lowercase s.
        /// </summary>
        [JsonProperty("adptserviceList")]
        public List<string> adptServiceList { get; set; }
    }
}
