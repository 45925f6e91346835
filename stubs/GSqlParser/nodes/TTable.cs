// Stand-in for General SQL Parser's TTable (gudusoft, not served by NuGet): only the members this
// product calls.
using System.Collections.Generic;
using gudusoft.gsqlparser.stmt;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// A table source of a statement: a named table, a subquery or a table-valued function.
    /// </summary>
    public class TTable : TParseTreeNode
    {
        internal TTable(ETableSource tableType)
        {
            TableType = tableType;
        }

        public ETableSource TableType { get; internal set; }

        public TObjectName TableName { get; internal set; }

        /// <summary>
        /// The table's own name without schema, or the alias of a subquery or function.
        /// </summary>
        public string Name => TableName?.ObjectString ?? AliasName;

        /// <summary>
        /// The name as written, with schema when there is one.
        /// </summary>
        public string FullName => TableName?.ToString() ?? AliasName;

        public TAliasClause AliasClause { get; internal set; }

        public string AliasName => AliasClause?.AliasName;

        public TSelectSqlStatement Subquery { get; internal set; }

        public TFunctionCall FuncCall { get; internal set; }

        /// <summary>
        /// The common table expression that this name refers to, if any.
        /// </summary>
        public TCTE CTE { get; internal set; }

        /// <summary>
        /// Whether the name refers to a common table expression.
        /// </summary>
        public bool CTEName => CTE != null;

        /// <summary>
        /// True for a named table or view of the database, false for a subquery, a function, a
        /// table variable or a common table expression.
        /// </summary>
        public bool BaseTable => TableType == ETableSource.objectname && CTE == null && !(TableName?.ObjectString ?? string.Empty).StartsWith("@");

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return TableName;
            yield return FuncCall;
            yield return Subquery;
        }

        internal override void PostVisit(TParseTreeVisitor visitor)
        {
            visitor.postVisit(this);
        }
    }
}
