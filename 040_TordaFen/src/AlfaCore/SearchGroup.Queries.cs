using System;

using QuanoLix;

namespace AlfaCore
{
    public partial class SearchGroup
    {
        /// <summary>
        /// The queries of the group's entries, one child per entry that has a query text.
        /// </summary>
        public QueryInfoObject ScanForQueries()
        {
            QueryInfoObject result = new QueryInfoObject();
            result.Name = name;
            result.Owner = this;
            foreach (AlfaSearchEntry entry in searchEntries)
            {
                if (String.IsNullOrWhiteSpace(entry.Query))
                    continue;
                QueryInfo info = new QueryInfo();
                info.Owner = this;
                info.Name = String.IsNullOrEmpty(entry.ClassName) ? name : entry.ClassName;
                info.Query = entry.Query;
                info.Path.Add(name);
                result.AddChildInfo(info);
            }
            return result;
        }
    }
}
