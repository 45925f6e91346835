// Stand-in for General SQL Parser's TExpressionList (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TExpressionList : TParseTreeNodeList<TExpression>
    {
        internal TExpressionList()
        {
        }

        public TExpression getExpression(int index)
        {
            return Elements[index];
        }
    }
}
