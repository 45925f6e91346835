// Stand-in for General SQL Parser's TOrderByItem (gudusoft, not served by NuGet): only the members
// this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    public class TOrderByItem : TParseTreeNode
    {
        internal TOrderByItem()
        {
        }

        public TExpression SortKey { get; internal set; }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return SortKey;
        }
    }
}
