// Stand-in for the Quanenia framework's IParserErrorResult (not served by NuGet): what an error handler
// tells the parser to do next.
namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface IParserErrorResult
    {
        /// <summary>Gets whether the parser goes on with the current term.</summary>
        bool Continue { get; }

        /// <summary>Gets whether the parser reports its own error for the failed match.</summary>
        bool ReportError { get; }
    }
}
