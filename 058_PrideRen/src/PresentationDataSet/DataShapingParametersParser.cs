/*
 * Turns data-shaping request values into a DatasetDataDemandParameters object. Both entry points
 * share one parsing path: the JObject overload wraps property lookup in a string-returning
 * function and passes it to the function-based overload. That overload reads each named value as
 * text and converts only the ones that are present. Booleans and integers go through Convert.
 * Sort, group, summary and select values are JSON arrays deserialized with Json.NET, and the
 * filter is kept as its raw serialized text.
 */
using System;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrideRen.PresentationDataSet
{
    internal static class DataShapingParametersParser
    {
        internal static DatasetDataDemandParameters Parse(JObject source)
        {
            // Casting the property to string passes on its value, not the property itself; a
            // missing property yields null, which the checks below skip.
            return Parse(prop => (string)source.Property(prop)!);
        }

        internal static DatasetDataDemandParameters Parse(Func<string, string> valueSource)
        {
            var requireTotalCount = valueSource("requireTotalCount");
            var requireGroupCount = valueSource("requireGroupCount");
            var isCountQuery = valueSource("isCountQuery");
            var skip = valueSource("skip");
            var take = valueSource("take");
            var sort = valueSource("sort");
            var group = valueSource("group");
            var filter = valueSource("filter");
            var totalSummary = valueSource("totalSummary");
            var groupSummary = valueSource("groupSummary");
            var select = valueSource("select");
            var auxiliaryData = valueSource("auxiliaryData");

            var parameters = new DatasetDataDemandParameters();

            // A value that is null or empty leaves the parameter at whatever default
            // DatasetDataDemandParameters gives it; Convert.ToBoolean accepts "true" or "false" in
            // any letter case and throws FormatException for other text.
            if (!string.IsNullOrEmpty(requireTotalCount))
            {
                parameters.RequireTotalCount = Convert.ToBoolean(requireTotalCount);
            }

            if (!string.IsNullOrEmpty(requireGroupCount))
            {
                parameters.RequireGroupCount = Convert.ToBoolean(requireGroupCount);
            }

            if (!string.IsNullOrEmpty(isCountQuery))
            {
                parameters.IsCountQuery = Convert.ToBoolean(isCountQuery);
            }

            // Skip and take must be integer text; Convert.ToInt32 throws on anything else, for
            // example "10.5".
            if (!string.IsNullOrEmpty(skip))
            {
                parameters.Skip = Convert.ToInt32(skip);
            }

            if (!string.IsNullOrEmpty(take))
            {
                parameters.Take = Convert.ToInt32(take);
            }

            if (!string.IsNullOrEmpty(sort))
            {
                parameters.Sort = JsonConvert.DeserializeObject<DataShapingSortInformation[]>(sort);
            }

            if (!string.IsNullOrEmpty(group))
            {
                parameters.Group = JsonConvert.DeserializeObject<DataShapingGroupingInformation[]>(group);
            }

            // The filter is stored unparsed as SerializedFilter, whereas the other structured
            // values are deserialized.
            if (!string.IsNullOrEmpty(filter))
            {
                parameters.SerializedFilter = filter;
            }

            if (!string.IsNullOrEmpty(totalSummary))
            {
                parameters.TotalAggregate = JsonConvert.DeserializeObject<DataShapingAggregateInformation[]>(totalSummary);
            }

            if (!string.IsNullOrEmpty(groupSummary))
            {
                parameters.GroupAggregate = JsonConvert.DeserializeObject<DataShapingAggregateInformation[]>(groupSummary);
            }

            if (!string.IsNullOrEmpty(select))
            {
                parameters.Select = JsonConvert.DeserializeObject<string[]>(select);
            }

            return parameters;
        }
    }
}
