// Stand-in for General SQL Parser's IExpressionVisitor (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// Receives the expressions of a tree walked by TExpression.inOrderTraverse. Returning false
    /// stops the walk below that expression.
    /// </summary>
    public interface IExpressionVisitor
    {
        bool exprVisit(TParseTreeNode pNode, bool isLeafNode);
    }
}
