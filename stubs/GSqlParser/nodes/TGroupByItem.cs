// Stand-in for General SQL Parser's TGroupByItem (gudusoft, not served by NuGet): only the members
// this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// One GROUP BY entry: an expression, or a GROUPING SETS list.
    /// </summary>
    public class TGroupByItem : TParseTreeNode
    {
        internal TGroupByItem()
        {
        }

        public TExpression Expr { get; internal set; }

        public TGroupingSet GroupingSet { get; internal set; }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Expr;
            yield return GroupingSet;
        }
    }
}
