// Stand-in for General SQL Parser's TPartitionClause (gudusoft, not served by NuGet): only the
// members this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    public class TPartitionClause : TParseTreeNode
    {
        internal TPartitionClause()
        {
        }

        public TExpressionList ExpressionList { get; } = new TExpressionList();

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return ExpressionList;
        }
    }
}
