// Stand-in for General SQL Parser's TOrderBy (gudusoft, not served by NuGet): only the members
// this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    public class TOrderBy : TParseTreeNode
    {
        internal TOrderBy()
        {
        }

        public TOrderByItemList Items { get; } = new TOrderByItemList();

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Items;
        }
    }
}
