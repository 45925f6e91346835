// Stand-in for General SQL Parser's TJoinItem (gudusoft, not served by NuGet): only the members
// this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// A table joined in a FROM entry, with its ON condition.
    /// </summary>
    public class TJoinItem : TParseTreeNode
    {
        internal TJoinItem()
        {
        }

        public TTable Table { get; internal set; }

        public TExpression OnCondition { get; internal set; }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Table;
            yield return OnCondition;
        }
    }
}
