// Stand-in for General SQL Parser's TConstant (gudusoft, not served by NuGet): only the members
// this product calls.
namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// A literal value: a string, number, NULL or binary value.
    /// </summary>
    public class TConstant : TParseTreeNode
    {
        internal TConstant(ELiteralType literalType)
        {
            LiteralType = literalType;
        }

        public ELiteralType LiteralType { get; }
    }
}
