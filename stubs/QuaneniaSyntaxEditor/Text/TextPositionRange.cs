// Stand-in for the Quanenia framework's TextPositionRange (not served by NuGet): a start and an end
// TextPosition.
namespace QuaneniaSoftware.Text
{
    public struct TextPositionRange
    {
        private readonly TextPosition startPosition;
        private readonly TextPosition endPosition;

        public TextPositionRange(TextPosition startPosition, TextPosition endPosition)
        {
            this.startPosition = startPosition;
            this.endPosition = endPosition;
        }

        public TextPositionRange(TextPosition position)
            : this(position, position)
        {
        }

        public TextPositionRange(int startLine, int startCharacter, int endLine, int endCharacter)
            : this(new TextPosition(startLine, startCharacter), new TextPosition(endLine, endCharacter))
        {
        }

        public bool IsZeroLength
        {
            get { return this.startPosition.Equals(this.endPosition); }
        }

        public static ITextPositionRangeCollection CreateCollection(TextPositionRange positionRange, bool createReadOnly)
        {
            return new TextPositionRangeCollection(new[] { positionRange }, createReadOnly);
        }

        public TextPosition StartPosition
        {
            get { return this.startPosition; }
        }

        public TextPosition EndPosition
        {
            get { return this.endPosition; }
        }
    }
}
