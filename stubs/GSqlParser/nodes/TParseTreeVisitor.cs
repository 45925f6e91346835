// Stand-in for General SQL Parser's TParseTreeVisitor (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// Receives the nodes of a parse tree, each after the nodes below it.
    /// </summary>
    public class TParseTreeVisitor
    {
        public virtual void postVisit(TParseTreeNode node)
        {
        }

        public virtual void postVisit(TExpression node)
        {
        }

        public virtual void postVisit(TObjectName node)
        {
        }

        public virtual void postVisit(TTable node)
        {
        }
    }
}
