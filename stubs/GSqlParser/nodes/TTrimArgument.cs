// Stand-in for General SQL Parser's TTrimArgument (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TTrimArgument : TParseTreeNode
    {
        internal TTrimArgument()
        {
        }

        public TExpression StringExpression { get; internal set; }

        public TExpression TrimCharacter { get; internal set; }
    }
}
