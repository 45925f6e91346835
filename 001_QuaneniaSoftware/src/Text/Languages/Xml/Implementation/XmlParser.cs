namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	using QuaneniaSoftware.Text.Lexing;
	using QuaneniaSoftware.Text.Parsing.LLParser;
	using QuaneniaSoftware.Text.Parsing.LLParser.Implementation;

	/// <summary>
	/// Represents a parser for the Xml language.
	/// </summary>
	public class XmlParser : XmlParserBase
	{
		// Methods
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlParser"/> class.
		/// </summary>
		/// <param name="grammar">The <see cref="Grammar"/> to associate with this <see cref="XmlParser"/> instance.</param>
		public XmlParser(Grammar grammar) : base(grammar)
		{
		}

		/// <summary>
		/// Creates and returns an <see cref="ITokenReader"/> instance compatible with the parser and the specified <see cref="ITextBufferReader"/>.
		/// </summary>
		/// <param name="reader">The <see cref="ITextBufferReader"/> from which text should be read.</param>
		/// <returns>A parser-compatible <see cref="ITokenReader"/> instance.</returns>
		public override ITokenReader CreateTokenReader(ITextBufferReader reader)
		{
			// Each reader gets its own lexer and classification type provider, so no lexer
			// instance is shared between readers.
			return new XmlTokenReader(reader, new XmlLexer(new XmlClassificationTypeProvider()));
		}
	}
}
