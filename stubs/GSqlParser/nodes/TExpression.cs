// Stand-in for General SQL Parser's TExpression (gudusoft, not served by NuGet): only the members
// this product calls.
using System.Collections.Generic;
using gudusoft.gsqlparser.stmt;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// An expression or condition. Binary operators keep their operands in LeftOperand and
    /// RightOperand; a NOT, unary sign or parenthesis keeps its operand in LeftOperand for
    /// parentheses and RightOperand otherwise; BETWEEN keeps the tested value in BetweenOperand
    /// and the bounds in LeftOperand and RightOperand; IN keeps the tested value in LeftOperand
    /// and the list or subquery in RightOperand.
    /// </summary>
    public class TExpression : TParseTreeNode
    {
        internal TExpression(EExpressionType type)
        {
            ExpressionType = type;
        }

        public EExpressionType ExpressionType { get; internal set; }

        public TExpression LeftOperand { get; internal set; }

        public TExpression RightOperand { get; internal set; }

        public TExpression BetweenOperand { get; internal set; }

        /// <summary>
        /// The expression this one is an operand, list element or function argument of.
        /// </summary>
        public TExpression ParentExpr { get; internal set; }

        public TObjectName ObjectOperand { get; internal set; }

        public TConstant ConstantOperand { get; internal set; }

        public TSelectSqlStatement SubQuery { get; internal set; }

        public TFunctionCall FunctionCall { get; internal set; }

        public TCaseExpression CaseExpression { get; internal set; }

        /// <summary>
        /// The elements of a list_t expression.
        /// </summary>
        public TExpressionList ExprList { get; internal set; }

        public EComparisonType ComparisonType { get; internal set; }

        /// <summary>
        /// Whether NOT is written in a NOT LIKE, NOT IN, NOT BETWEEN or IS NOT NULL.
        /// </summary>
        public bool NotOperator { get; internal set; }

        /// <summary>
        /// Walks the expression tree in order: left operand, this expression, right operand and
        /// list elements. A visitor answer of false stops the walk.
        /// </summary>
        public void inOrderTraverse(IExpressionVisitor visitor)
        {
            Walk(visitor);
        }

        /// <summary>
        /// Joins the condition to this one with AND; this condition is put in parentheses first.
        /// </summary>
        public void addANDCondition(string condition)
        {
            string current = String;
            String = string.IsNullOrWhiteSpace(current) ? condition : "(" + current + ") AND " + condition;
        }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return ObjectOperand;
            yield return BetweenOperand;
            yield return LeftOperand;
            yield return RightOperand;
            yield return ExprList;
            yield return FunctionCall;
            yield return CaseExpression;
            yield return SubQuery;
        }

        internal override void PostVisit(TParseTreeVisitor visitor)
        {
            visitor.postVisit(this);
        }

        private bool Walk(IExpressionVisitor visitor)
        {
            bool leaf = LeftOperand == null && RightOperand == null && (ExprList == null || ExprList.Count == 0);
            if (leaf)
            {
                return visitor.exprVisit(this, true);
            }

            if (LeftOperand != null && !LeftOperand.Walk(visitor))
            {
                return false;
            }
            if (!visitor.exprVisit(this, false))
            {
                return false;
            }
            if (RightOperand != null && !RightOperand.Walk(visitor))
            {
                return false;
            }
            if (ExprList != null)
            {
                foreach (var element in ExprList)
                {
                    if (!element.Walk(visitor))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
