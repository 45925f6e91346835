// Stand-in for the Quanenia framework's IParserState (not served by NuGet): what a running LL parse
// shares with the grammar's callbacks.
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface IParserState
    {
        ITokenReader TokenReader { get; }

        IAstNodeBuilder AstNodeBuilder { get; }

        ITextSnapshot Snapshot { get; }

        object CustomData { get; set; }

        IEnumerable<IParseError> ParseErrors { get; }

        int[] UntargetableParseErrorTokenIds { get; set; }

        void ReportError(IParseError error);
    }
}
