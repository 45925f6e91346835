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
