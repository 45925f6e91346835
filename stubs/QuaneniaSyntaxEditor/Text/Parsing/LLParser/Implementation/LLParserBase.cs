// Stand-in for the Quanenia framework's LLParserBase (not served by NuGet): makes a token reader and a
// parser state, lets the grammar parse, and turns the state into LLParseData.
using System;

namespace QuaneniaSoftware.Text.Parsing.LLParser.Implementation
{
    public abstract class LLParserBase : IParser
    {
        private readonly Grammar grammar;

        protected LLParserBase(Grammar grammar)
        {
            if (grammar == null)
            {
                throw new ArgumentNullException("grammar");
            }
            this.grammar = grammar;
        }

        public Grammar Grammar
        {
            get { return this.grammar; }
        }

        public IParseData Parse(IParseRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            ITextBufferReader reader = request.TextBufferReader ?? request.Snapshot.GetMergedBufferReader();
            var state = new ParserState(request.Snapshot, this.CreateTokenReader(reader));
            this.InitializeParserState(state, request);
            this.grammar.Parse(state);
            return this.CreateParseData(request, state);
        }

        public abstract ITokenReader CreateTokenReader(ITextBufferReader reader);

        protected virtual void InitializeParserState(IParserState state, IParseRequest request)
        {
        }

        protected virtual IParseData CreateParseData(IParseRequest request, IParserState state)
        {
            var data = new LLParseData();
            this.InitializeParseData(data, state);
            return data;
        }

        protected void InitializeParseData(LLParseData parseData, IParserState state)
        {
            if (parseData == null || state == null)
            {
                return;
            }
            parseData.Snapshot = state.Snapshot;
            parseData.Ast = state.AstNodeBuilder != null ? state.AstNodeBuilder.RootNode : null;
            parseData.Errors.Clear();
            foreach (IParseError error in state.ParseErrors)
            {
                parseData.Errors.Add(error);
            }
        }
    }
}
