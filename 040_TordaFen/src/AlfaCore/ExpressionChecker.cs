using gudusoft.gsqlparser;
using gudusoft.gsqlparser.nodes;

namespace AlfaCore;

/// <summary>
/// Removes from a parsed SQL expression the conditions that still refer to a SQL variable
/// (@name or :name), i.e. a parameter for which no value was given. A removed side of an AND/OR
/// leaves the other side; a condition whose sides are all removed is removed as a whole.
/// </summary>
public class ExpressionChecker
{
    private readonly NativeSqlParser parser;

    public ExpressionChecker(NativeSqlParser parser)
    {
        this.parser = parser;
    }

    /// <summary>
    /// Checks the arguments of a function call (e.g. a table-valued function in a FROM clause).
    /// </summary>
    public void checkFunctionCall(TFunctionCall functionCall)
    {
        if (functionCall?.Args == null)
        {
            return;
        }

        foreach (TExpression arg in functionCall.Args)
        {
            checkExpression(arg);
        }
    }

    /// <summary>
    /// Removes the conditions of the expression that refer to a variable; returns true if the
    /// whole expression was removed.
    /// </summary>
    public bool checkExpression(TExpression expression)
    {
        if (expression == null)
        {
            return false;
        }

        switch (expression.ExpressionType)
        {
            case EExpressionType.logical_and_t:
            case EExpressionType.logical_or_t:
                bool leftRemoved = checkExpression(expression.LeftOperand);
                bool rightRemoved = checkExpression(expression.RightOperand);
                if (leftRemoved && rightRemoved)
                {
                    expression.String = string.Empty;
                    return true;
                }
                if (leftRemoved)
                {
                    expression.String = expression.RightOperand.String;
                }
                else if (rightRemoved)
                {
                    expression.String = expression.LeftOperand.String;
                }
                return false;

            case EExpressionType.parenthesis_t:
            case EExpressionType.logical_not_t:
                TExpression inner = expression.LeftOperand ?? expression.RightOperand;
                if (inner != null && checkExpression(inner))
                {
                    expression.String = string.Empty;
                    return true;
                }
                return false;

            case EExpressionType.simple_object_name_t:
            case EExpressionType.simple_constant_t:
            case EExpressionType.subquery_t:
            case EExpressionType.function_t:
            case EExpressionType.list_t:
                // an operand, not a condition of its own
                return false;

            default:
                if (ContainsVariable(expression))
                {
                    expression.String = string.Empty;
                    return true;
                }
                return false;
        }
    }

    private static bool ContainsVariable(TExpression expression)
    {
        var finder = new VariableFinder();
        expression.inOrderTraverse(finder);
        return finder.Found;
    }

    private static bool IsVariable(string text)
    {
        text = text?.Trim();
        if (string.IsNullOrEmpty(text) || text.Length < 2 || text.StartsWith("@@"))
        {
            return false;
        }
        return (text[0] == '@' || text[0] == ':') && (char.IsLetterOrDigit(text[1]) || text[1] == '_');
    }

    private class VariableFinder : IExpressionVisitor
    {
        public bool Found { get; private set; }

        public bool exprVisit(TParseTreeNode pNode, bool isLeafNode)
        {
            if (isLeafNode && pNode is TExpression expr
                && (expr.ExpressionType == EExpressionType.simple_object_name_t
                    || expr.ExpressionType == EExpressionType.simple_constant_t)
                && IsVariable(expr.String))
            {
                Found = true;
                return false;
            }
            return true;
        }
    }
}
