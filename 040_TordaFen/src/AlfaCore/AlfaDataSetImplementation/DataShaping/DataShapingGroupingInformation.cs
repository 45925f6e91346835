/*
 * Describes one grouping level: GroupBy maps to JSON "selector", alongside a group interval and an
 * optional expanded flag.
 */
using Newtonsoft.Json;

namespace AlfaCore.AlfaDataSetImplementation.DataShaping;

public class DataShapingGroupingInformation
{
    [JsonProperty("selector")]
    public string GroupBy { get; set; }

    public string GroupInterval { get; set; }

    public bool? IsExpanded { get; set; }
}
