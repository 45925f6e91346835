// Stand-in for the Quanenia framework's IParseRequest (not served by NuGet): what a parser is asked to
// parse.
namespace QuaneniaSoftware.Text.Parsing
{
    public interface IParseRequest
    {
        ISyntaxLanguage Language { get; }

        ITextSnapshot Snapshot { get; }

        ITextBufferReader TextBufferReader { get; }
    }
}
