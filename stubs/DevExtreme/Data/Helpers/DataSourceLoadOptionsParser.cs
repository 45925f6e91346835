// Stand-in for DevExtreme.AspNet.Data.Helpers.DataSourceLoadOptionsParser (not served by NuGet): reads
// the load options that the DevExtreme client sends as query values; the JSON is read by Newtonsoft.Json.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DevExtreme.AspNet.Data.Helpers
{
    public static class DataSourceLoadOptionsParser
    {
        public static void Parse(DataSourceLoadOptionsBase loadOptions, Func<string, string> valueSource)
        {
            if (loadOptions == null)
            {
                throw new ArgumentNullException(nameof(loadOptions));
            }
            if (valueSource == null)
            {
                throw new ArgumentNullException(nameof(valueSource));
            }

            string requireTotalCount = valueSource("requireTotalCount");
            string requireGroupCount = valueSource("requireGroupCount");
            string isCountQuery = valueSource("isCountQuery");
            string skip = valueSource("skip");
            string take = valueSource("take");
            string sort = valueSource("sort");
            string group = valueSource("group");
            string filter = valueSource("filter");
            string totalSummary = valueSource("totalSummary");
            string groupSummary = valueSource("groupSummary");
            string select = valueSource("select");

            if (!string.IsNullOrEmpty(requireTotalCount))
            {
                loadOptions.RequireTotalCount = Convert.ToBoolean(requireTotalCount, CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(requireGroupCount))
            {
                loadOptions.RequireGroupCount = Convert.ToBoolean(requireGroupCount, CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(isCountQuery))
            {
                loadOptions.IsCountQuery = Convert.ToBoolean(isCountQuery, CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(skip))
            {
                loadOptions.Skip = Convert.ToInt32(skip, CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(take))
            {
                loadOptions.Take = Convert.ToInt32(take, CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(sort))
            {
                loadOptions.Sort = JArray.Parse(sort).ToObject<SortingInfo[]>();
            }
            if (!string.IsNullOrEmpty(group))
            {
                loadOptions.Group = JArray.Parse(group).ToObject<GroupingInfo[]>();
            }
            if (!string.IsNullOrEmpty(filter))
            {
                // JToken.Parse uses Newtonsoft's default date handling, so an ISO date string
                // inside the filter becomes a DateTime in the list. The DevExtreme.AspNet.Data
                // parser reads the filter with DateParseHandling.None, so there such strings stay
                // as the client sent them.
                loadOptions.Filter = (IList)ToPlain(JToken.Parse(filter));
            }
            if (!string.IsNullOrEmpty(totalSummary))
            {
                loadOptions.TotalSummary = JArray.Parse(totalSummary).ToObject<SummaryInfo[]>();
            }
            if (!string.IsNullOrEmpty(groupSummary))
            {
                loadOptions.GroupSummary = JArray.Parse(groupSummary).ToObject<SummaryInfo[]>();
            }
            if (!string.IsNullOrEmpty(select))
            {
                loadOptions.Select = JArray.Parse(select).ToObject<string[]>();
            }
        }

        // Filter arrays become ArrayLists of plain CLR values, as the loader expects.
        private static object ToPlain(JToken token)
        {
            if (token is JArray array)
            {
                return new ArrayList(array.Select(ToPlain).ToList());
            }
            if (token is JValue value)
            {
                return value.Value;
            }
            return token.ToString();
        }
    }
}
