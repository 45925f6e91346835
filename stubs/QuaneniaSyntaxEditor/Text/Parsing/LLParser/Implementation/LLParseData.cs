// Stand-in for the Quanenia framework's LLParseData (not served by NuGet): a plain holder of the syntax
// tree, the snapshot and the parse errors.
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser.Implementation
{
    public class LLParseData : ILLParseData
    {
        private readonly List<IParseError> errors = new List<IParseError>();

        public IAstNode Ast { get; set; }

        public ITextSnapshot Snapshot { get; set; }

        public IList<IParseError> Errors
        {
            get { return this.errors; }
        }

        IEnumerable<IParseError> IParseErrorProvider.Errors
        {
            get { return this.errors; }
        }
    }
}
