// Stand-in for the Quanenia framework's ParseError (not served by NuGet): one error found by a parser
// or validator, with the text range it covers.
namespace QuaneniaSoftware.Text.Parsing
{
    public class ParseError : IParseError
    {
        private readonly ParseErrorLevel level;
        private readonly string description;
        private readonly TextPositionRange positionRange;

        public ParseError(ParseErrorLevel level, string description, TextPositionRange positionRange)
        {
            this.level = level;
            this.description = description;
            this.positionRange = positionRange;
        }

        public string Description
        {
            get { return this.description; }
        }

        public ParseErrorLevel Level
        {
            get { return this.level; }
        }

        public TextPositionRange PositionRange
        {
            get { return this.positionRange; }
        }

        public override string ToString()
        {
            return this.positionRange.StartPosition + ": " + this.description;
        }
    }
}
