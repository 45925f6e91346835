// Stand-in for General SQL Parser's TJoin (gudusoft, not served by NuGet): only the members this
// product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// One entry of a FROM list: its first table and the tables joined to it.
    /// </summary>
    public class TJoin : TParseTreeNode
    {
        internal TJoin()
        {
        }

        public TTable Table { get; internal set; }

        public TJoinItemList JoinItems { get; } = new TJoinItemList();

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Table;
            yield return JoinItems;
        }
    }
}
