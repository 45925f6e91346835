/*
 * Describes one aggregate, with AggregateBy read from JSON "selector" and AggregateType from
 * "summaryType".
 */
using Newtonsoft.Json;

namespace AlfaCore.AlfaDataSetImplementation.DataShaping;

public class DataShapingAggregateInformation
{
    [JsonProperty("selector")]
    public string AggregateBy { get; set; }

    [JsonProperty("summaryType")]
    public string AggregateType { get; set; }
}
