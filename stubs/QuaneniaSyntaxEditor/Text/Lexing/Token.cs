// Stand-in for the Quanenia framework's token implementation (not served by NuGet): a plain IToken.
namespace QuaneniaSoftware.Text.Lexing
{
    public class Token : IToken
    {
        public Token(int id, string key, int startOffset, int endOffset, TextPosition startPosition, TextPosition endPosition)
        {
            this.Id = id;
            this.Key = key;
            this.StartOffset = startOffset;
            this.EndOffset = endOffset;
            this.StartPosition = startPosition;
            this.EndPosition = endPosition;
        }

        public int Id { get; private set; }

        public string Key { get; private set; }

        public int StartOffset { get; private set; }

        public int EndOffset { get; private set; }

        public int Length
        {
            get { return this.EndOffset - this.StartOffset; }
        }

        public TextRange TextRange
        {
            get { return new TextRange(this.StartOffset, this.EndOffset); }
        }

        public TextPosition StartPosition { get; private set; }

        public TextPosition EndPosition { get; private set; }

        public TextPositionRange PositionRange
        {
            get { return new TextPositionRange(this.StartPosition, this.EndPosition); }
        }

        public override string ToString()
        {
            return this.Key + "(" + this.Id + ") " + this.StartOffset + "-" + this.EndOffset;
        }
    }
}
