// Stand-in for General SQL Parser's TCTE (gudusoft, not served by NuGet): only the members this
// product calls. In T-SQL a common table expression is always a query, so only Subquery is set.
using System.Collections.Generic;
using gudusoft.gsqlparser.stmt;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// A common table expression of a WITH clause.
    /// </summary>
    public class TCTE : TParseTreeNode
    {
        internal TCTE()
        {
        }

        public TObjectName TableName { get; internal set; }

        public TObjectNameList ColumnList { get; internal set; }

        public TSelectSqlStatement Subquery { get; internal set; }

        public TInsertSqlStatement InsertStmt { get; internal set; }

        public TUpdateSqlStatement UpdateStmt { get; internal set; }

        public TDeleteSqlStatement DeleteStmt { get; internal set; }

        public TCustomSqlStatement PreparableStmt { get; internal set; }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Subquery;
        }
    }
}
