// Stand-in for General SQL Parser's TWindowDef (gudusoft, not served by NuGet): only the members
// this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// An OVER clause: its PARTITION BY and ORDER BY.
    /// </summary>
    public class TWindowDef : TParseTreeNode
    {
        internal TWindowDef()
        {
        }

        public TPartitionClause PartitionClause { get; internal set; }

        public TOrderBy orderBy { get; internal set; }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return PartitionClause;
            yield return orderBy;
        }
    }
}
