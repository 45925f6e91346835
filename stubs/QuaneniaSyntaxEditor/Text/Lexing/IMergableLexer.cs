// Stand-in for the Quanenia framework's IMergableLexer (not served by NuGet). Reduced contract: the
// lexer reads the next token at the reader's offset and moves the reader past it; null at the end.
namespace QuaneniaSoftware.Text.Lexing
{
    public interface IMergableLexer
    {
        IToken GetNextToken(ITextBufferReader reader);
    }
}
