// Stand-in for General SQL Parser's TGroupingSetItem (gudusoft, not served by NuGet): only the
// members this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    public class TGroupingSetItem : TParseTreeNode
    {
        internal TGroupingSetItem()
        {
        }

        public TExpression Grouping_expression { get; internal set; }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Grouping_expression;
        }
    }
}
