// Stand-in for General SQL Parser's TGroupingSet (gudusoft, not served by NuGet): only the members
// this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    public class TGroupingSet : TParseTreeNode
    {
        internal TGroupingSet()
        {
        }

        public TGroupingSetItemList Items { get; } = new TGroupingSetItemList();

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Items;
        }
    }
}
