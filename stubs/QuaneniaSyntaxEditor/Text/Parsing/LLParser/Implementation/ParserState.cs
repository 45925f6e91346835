// Stand-in for the Quanenia framework's parser state (not served by NuGet): a plain IParserState with
// a list-based node builder.
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser.Implementation
{
    public class ParserState : IParserState
    {
        private readonly List<IParseError> errors = new List<IParseError>();

        public ParserState(ITextSnapshot snapshot, ITokenReader tokenReader)
        {
            this.Snapshot = snapshot;
            this.TokenReader = tokenReader;
            this.AstNodeBuilder = new NodeBuilder();
        }

        public ITokenReader TokenReader { get; private set; }

        public IAstNodeBuilder AstNodeBuilder { get; private set; }

        public ITextSnapshot Snapshot { get; private set; }

        public object CustomData { get; set; }

        public IEnumerable<IParseError> ParseErrors
        {
            get { return this.errors; }
        }

        public int[] UntargetableParseErrorTokenIds { get; set; }

        public void ReportError(IParseError error)
        {
            if (error != null)
            {
                this.errors.Add(error);
            }
        }

        private sealed class NodeBuilder : IAstNodeBuilder
        {
            private readonly List<IAstNodeMatch> matches = new List<IAstNodeMatch>();

            public IAstNode RootNode { get; set; }

            public IList<IAstNodeMatch> Matches
            {
                get { return this.matches; }
            }
        }
    }
}
