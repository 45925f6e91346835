// Stand-in for General SQL Parser's TAnalyticFunction (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TAnalyticFunction : TParseTreeNode
    {
        internal TAnalyticFunction()
        {
        }

        public TExpressionList PartitionBy_ExprList { get; internal set; }

        public TOrderBy OrderBy { get; internal set; }
    }
}
