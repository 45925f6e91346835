// Stand-in for General SQL Parser's TInExpr (gudusoft, not served by NuGet): only the members
// this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TInExpr : TParseTreeNode
    {
        internal TInExpr()
        {
        }

        public TExpressionList ExprList { get; internal set; }

        public TExpression Func_expr { get; internal set; }
    }
}
