// Stand-in for the Quanenia framework's IToken (not served by NuGet): one token a lexer read, with its
// id and its place in the text.
namespace QuaneniaSoftware.Text.Lexing
{
    public interface IToken
    {
        int Id { get; }

        string Key { get; }

        int StartOffset { get; }

        int EndOffset { get; }

        int Length { get; }

        TextRange TextRange { get; }

        TextPosition StartPosition { get; }

        TextPosition EndPosition { get; }

        TextPositionRange PositionRange { get; }
    }
}
