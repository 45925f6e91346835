// Stand-in for the Quanenia framework's Grammar (not served by NuGet). This stand-in has no production
// language: a grammar parses by overriding Parse; the default reads every token and builds no tree.
namespace QuaneniaSoftware.Text.Parsing.LLParser.Implementation
{
    public abstract class Grammar
    {
        protected Grammar()
        {
        }

        protected Grammar(string languageKey)
        {
            this.LanguageKey = languageKey;
        }

        public string LanguageKey { get; private set; }

        /// <summary>Runs the grammar over the state's token reader.</summary>
        protected internal virtual void Parse(IParserState state)
        {
            while (state.TokenReader.Advance())
            {
            }
        }
    }
}
