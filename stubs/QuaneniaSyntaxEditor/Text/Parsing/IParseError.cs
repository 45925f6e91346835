// Stand-in for the Quanenia framework's IParseError (not served by NuGet).
namespace QuaneniaSoftware.Text.Parsing
{
    public interface IParseError
    {
        string Description { get; }

        ParseErrorLevel Level { get; }

        TextPositionRange PositionRange { get; }
    }
}
