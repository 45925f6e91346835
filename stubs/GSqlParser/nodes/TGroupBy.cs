// Stand-in for General SQL Parser's TGroupBy (gudusoft, not served by NuGet): only the members
// this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// A GROUP BY clause with the HAVING condition that follows it.
    /// </summary>
    public class TGroupBy : TParseTreeNode
    {
        internal TGroupBy()
        {
        }

        public TGroupByItemList Items { get; } = new TGroupByItemList();

        public TExpression HavingClause { get; internal set; }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Items;
            yield return HavingClause;
        }
    }
}
