// Stand-in for General SQL Parser's TFunctionCall (gudusoft, not served by NuGet): only the
// members this product calls. T-SQL calls keep all their arguments in Args; the special-syntax
// parts (TrimArgument, InExpr, XML and analytic parts) belong to other dialects and stay null.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    public class TFunctionCall : TParseTreeNode
    {
        internal TFunctionCall()
        {
        }

        public TObjectName FunctionName { get; internal set; }

        public EFunctionType FunctionType { get; internal set; }

        public TExpressionList Args { get; internal set; }

        public TTrimArgument TrimArgument { get; internal set; }

        public TExpression Expr1 { get; internal set; }

        public TExpression Expr2 { get; internal set; }

        public TExpression Parameter { get; internal set; }

        public TInExpr InExpr { get; internal set; }

        public TExpression XMLType_Instance { get; internal set; }

        public TExpression XPath_String { get; internal set; }

        public TExpression Namespace_String { get; internal set; }

        public TOrderByItemList OrderByList { get; internal set; }

        public TAnalyticFunction AnalyticFunction { get; internal set; }

        /// <summary>
        /// The OVER clause of a window or aggregate function.
        /// </summary>
        public TWindowDef WindowDef { get; internal set; }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Args;
            yield return Expr1;
            yield return Expr2;
            yield return WindowDef;
        }
    }
}
