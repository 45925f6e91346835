// Stand-in for the Quanenia framework's ILLParseData (not served by NuGet): parse data with a syntax
// tree, the parsed snapshot and the errors found.
namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface ILLParseData : IParseData, IParseErrorProvider
    {
        IAstNode Ast { get; }

        ITextSnapshot Snapshot { get; }
    }
}
