/*
 * Carries one shaping outcome: data rows or selector values, a summary and counts. Counts start at
 * -1; with DefaultValue(-1) and Ignore, Json.NET omits a count still at -1 and a null Summary.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace AlfaCore.AlfaDataSetImplementation.DataShaping
{
    public class DataShapingResult
    {
        public IEnumerable<AlfaDataSetRow> Rows { get; set; }
        public ICollection<DataShapingSelectorElement> SelectorValues { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public object[] Summary { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(-1)]
        public int TotalCount { get; set; } = -1;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(-1)]
        public int GroupCount { get; set; } = -1;
    }

}
