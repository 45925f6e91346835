// Stand-in for DevExtreme.AspNet.Data's DataSourceLoadOptionsBase (not served by NuGet): the paging,
// sorting, filtering, grouping and summary settings that DataSourceLoader applies.
using System.Collections;

namespace DevExtreme.AspNet.Data
{
    public class DataSourceLoadOptionsBase
    {
        public bool RequireTotalCount { get; set; }

        public bool RequireGroupCount { get; set; }

        public bool IsCountQuery { get; set; }

        public int Skip { get; set; }

        public int Take { get; set; }

        public SortingInfo[] Sort { get; set; }

        public GroupingInfo[] Group { get; set; }

        /// <summary>DevExtreme filter expression: ["field", "op", value], [expr, "and", expr], ["!", expr].</summary>
        public IList Filter { get; set; }

        public SummaryInfo[] TotalSummary { get; set; }

        public SummaryInfo[] GroupSummary { get; set; }

        public string[] Select { get; set; }

        public string[] PrimaryKey { get; set; }

        public bool? PaginateViaPrimaryKey { get; set; }

        /// <summary>Compare strings in lower case; null means the default (case-insensitive).</summary>
        public bool? StringToLower { get; set; }
    }
}
