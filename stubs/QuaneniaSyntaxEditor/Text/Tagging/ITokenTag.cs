// Stand-in for the syntax-editor framework's ITokenTag (not served by NuGet): only the members this
// product calls. A tag that carries the token a lexer read at the tagged range.
using QuaneniaSoftware.Text.Lexing;

namespace QuaneniaSoftware.Text.Tagging
{
    public interface ITokenTag : ITag
    {
        IToken Token { get; }
    }
}
