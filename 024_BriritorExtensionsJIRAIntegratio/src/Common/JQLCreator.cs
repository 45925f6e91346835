using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.JIRAIntegration.Common
{
    /// <summary>
    /// Builds the JQL queries of a filter given as JQL field name to values. The field with the
    /// most values splits the search: one JQL per value of it, each with "in" clauses for the
    /// other fields, so that no single query gets too long. The key "netchange" holds the date
    /// ("yyyy-MM-dd HH:mm") after which issues must have been updated; empty values are ignored.
    /// </summary>
    public static class JQLCreator
    {
        public const string NetChangeKey = "netchange";

        public static IEnumerable<string> GetSplitJQLs(Dictionary<string, List<string>> filters)
        {
            List<string> jqls = new List<string>();

            Dictionary<string, List<string>> fieldFilters = new Dictionary<string, List<string>>();
            string netChangeClause = string.Empty;

            foreach (KeyValuePair<string, List<string>> filter in filters)
            {
                List<string> values = filter.Value == null
                    ? new List<string>()
                    : filter.Value.Where(v => !string.IsNullOrEmpty(v)).Distinct().ToList();

                if (values.Count == 0)
                    continue;

                if (filter.Key.Equals(NetChangeKey))
                {
                    netChangeClause = "updated > '" + values[0] + "'";
                    continue;
                }

                fieldFilters[filter.Key] = values;
            }

            if (fieldFilters.Count == 0)
            {
                // Only a net change date (or nothing) narrows the search.
                if (!string.IsNullOrEmpty(netChangeClause))
                    jqls.Add(netChangeClause);

                return jqls;
            }

            KeyValuePair<string, List<string>> splitter = fieldFilters.OrderByDescending(f => f.Value.Count).First();

            List<string> otherClauses = fieldFilters
                .Where(f => f.Key != splitter.Key)
                .Select(f => string.Format("{0} in ({1})", f.Key, string.Join(",", f.Value.Select(QuoteValue))))
                .ToList();

            if (!string.IsNullOrEmpty(netChangeClause))
                otherClauses.Add(netChangeClause);

            foreach (string value in splitter.Value)
            {
                List<string> clauses = new List<string> { string.Format("{0}={1}", splitter.Key, QuoteValue(value)) };
                clauses.AddRange(otherClauses);
                jqls.Add(string.Join(" AND ", clauses));
            }

            return jqls;
        }

        private static string QuoteValue(string value)
        {
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
