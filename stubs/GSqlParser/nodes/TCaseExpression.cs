// Stand-in for General SQL Parser's TCaseExpression (gudusoft, not served by NuGet): only the
// members this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// A CASE expression: the tested value of a simple CASE, the WHEN items and the ELSE value.
    /// </summary>
    public class TCaseExpression : TParseTreeNode
    {
        internal TCaseExpression()
        {
        }

        public TExpression Input_expr { get; internal set; }

        public TExpression Else_expr { get; internal set; }

        public TWhenClauseItemList WhenClauseItemList { get; } = new TWhenClauseItemList();

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Input_expr;
            yield return WhenClauseItemList;
            yield return Else_expr;
        }
    }
}
