// Stand-in for General SQL Parser's TReturningClause (gudusoft, not served by NuGet): only the
// members this product calls. RETURNING is Oracle syntax; T-SQL statements never have one.
namespace gudusoft.gsqlparser.nodes
{
    public class TReturningClause : TParseTreeNode
    {
        internal TReturningClause()
        {
        }

        public TExpressionList ColumnValueList { get; internal set; }

        public TExpressionList VariableList { get; internal set; }
    }
}
