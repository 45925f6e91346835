namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	using System.CodeDom.Compiler;
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Lexing;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.LLParser.Implementation;
	
	/// <summary>Represents a merger of grammar tokens and lexical analysis embedded language tokens for use within an LL parser.</summary>
	public class XmlTokenReader : MergableTokenReader
	{

		#region Constructors and Destructor
		
		/// <summary>Initializes a new instance of the <see cref="XmlTokenReader"/> class.</summary>
		/// <param name="reader">An <see cref="ITextBufferReader"/> for the text to be read as tokens.</param>
		/// <param name="rootLexer">A root <see cref="IMergableLexer"/> for embedded lexical analysis.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="Lexer")]
		public XmlTokenReader(ITextBufferReader reader, IMergableLexer rootLexer) : base(reader, rootLexer)
		{
		}
		#endregion
		
		#region Methods
		
		/// <summary>Gets the next token.</summary>
		/// <returns>
		///   The next <see cref="IToken"/>.
		/// </returns>
		protected override IToken GetNextToken()
		{
			// Skip over tokens that are not consumed by the parser
			IToken result = base.GetNextToken();
			// Loops only until the underlying reader reports its end, so the last token read is
			// returned even when it is one of the skipped kinds.
			while (!base.IsAtEnd)
			{
				switch (result.Id)
				{
					// Default, entity, identifier and whitespace tokens never reach the grammar;
					// any other id is handed to the parser as is.
					case XmlTokenId.Default:
					case XmlTokenId.Entity:
					case XmlTokenId.Identifier:
					case XmlTokenId.Whitespace:
					{
						result = base.GetNextToken();
						break;
					}
					default:
					{
						return result;
					}
				}
			}
			
			// At end of input the current token is returned unfiltered, which may be a skipped
			// kind or the end marker.
			return result;
		}
		#endregion
	}
}
