// Stand-in for the Quanenia framework's ITokenReader (not served by NuGet): the token stream an LL
// parser reads, with look-ahead.
using QuaneniaSoftware.Text.Lexing;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface ITokenReader
    {
        IToken Token { get; }

        IToken LookAheadToken { get; }

        bool IsAtEnd { get; }

        int Offset { get; }

        IToken GetLookAheadToken(int count);

        string GetTokenText(IToken token);

        TextPosition OffsetToPosition(int offset);

        bool Advance();

        bool AdvanceTo(params int[] tokenIds);
    }
}
