/*
 * Carries one shaping request: sort and group entries, a filter as serialized text, total and
 * group aggregates, selected fields, optional case-insensitivity, and boolean settings that start
 * as a new non-null instance.
 */
using Newtonsoft.Json;

namespace AlfaCore.AlfaDataSetImplementation.DataShaping
{
    public class DataShapingParameters
    {
        public DataShapingSortInformation[] Sort { get; set; }
        public DataShapingGroupingInformation[] Group { get; set; }
        public string SerializedFilter { get; set; }
        public DataShapingAggregateInformation[] TotalAggregate { get; set; }
        public DataShapingAggregateInformation[] GroupAggregate { get; set; }
        public string[] Select { get; set; }
        public bool? IsCaseInsensitive { get; set; }
        public DataShapingBooleanConfiguration BooleanConfiguration { get; set; } = new();
    }
}
