// Stand-in for General SQL Parser's TWhenClauseItem (gudusoft, not served by NuGet): only the
// members this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    public class TWhenClauseItem : TParseTreeNode
    {
        internal TWhenClauseItem()
        {
        }

        public TExpression Comparison_expr { get; internal set; }

        public TExpression Return_expr { get; internal set; }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Comparison_expr;
            yield return Return_expr;
        }
    }
}
