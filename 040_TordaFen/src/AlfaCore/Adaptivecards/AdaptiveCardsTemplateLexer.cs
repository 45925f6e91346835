/*
 * Turns a character stream into ANTLR tokens one call at a time. NextToken looks at the next
 * character, picks a token kind, and lets Consume, ReadString or ReadNumber advance the stream.
 * Consume is the only place the stream moves, so it also keeps the running line and 0-based column
 * that each token is stamped with.
 */
using System;
using Antlr4.Runtime;

namespace AlfaCore.Adaptivecards;

/// <summary>
/// Hand-written lexer for adaptive-card templates: splits the JSON markup into tokens
/// (braces, brackets, colon, comma, strings, numbers, true/false/null). Whitespace goes to the
/// hidden channel. The ${...} binding expressions stay inside the string tokens; the visitor reads them.
/// </summary>
public class AdaptiveCardsTemplateLexer : ITokenSource
{
	public const int LBRACE = 1;
	public const int RBRACE = 2;
	public const int LBRACK = 3;
	public const int RBRACK = 4;
	public const int COLON = 5;
	public const int COMMA = 6;
	public const int STRING = 7;
	public const int NUMBER = 8;
	public const int TRUE = 9;
	public const int FALSE = 10;
	public const int NULL = 11;
	public const int WS = 12;

	private readonly ICharStream _input;
	/// <summary>
	/// Built once in the constructor and handed to every token, which ties each token to this lexer
	/// and its input.
	/// </summary>
	private readonly Tuple<ITokenSource, ICharStream> _source;
	private int _line = 1;
	private int _column;

	public AdaptiveCardsTemplateLexer(ICharStream input)
	{
		_input = input ?? throw new ArgumentNullException(nameof(input));
		_source = Tuple.Create<ITokenSource, ICharStream>(this, input);
	}

	public int Line => _line;

	public int Column => _column;

	public ICharStream InputStream => _input;

	public string SourceName => _input.SourceName;

	public ITokenFactory TokenFactory { get; set; } = CommonTokenFactory.Default;

	public IToken NextToken()
	{
		int start = _input.Index;
		int line = _line;
		int column = _column;
		int c = _input.LA(1);

		if (c == IntStreamConstants.EOF)
		{
			// The EOF token spans start to start-1, an empty range. Nothing is consumed, so every
			// later call returns EOF again.
			return TokenFactory.Create(_source, TokenConstants.EOF, "<EOF>", TokenConstants.DefaultChannel, start, start - 1, line, column);
		}

		int type;
		int channel = TokenConstants.DefaultChannel;
		switch (c)
		{
			case '{': Consume(); type = LBRACE; break;
			case '}': Consume(); type = RBRACE; break;
			case '[': Consume(); type = LBRACK; break;
			case ']': Consume(); type = RBRACK; break;
			case ':': Consume(); type = COLON; break;
			case ',': Consume(); type = COMMA; break;
			case '"': ReadString(); type = STRING; break;
			case ' ':
			case '\t':
			case '\r':
			case '\n':
			// A byte-order mark counts as whitespace, so a template that starts with one still
			// lexes.
			case '\uFEFF':
				while (IsWhitespace(_input.LA(1)))
					Consume();
				type = WS;
				channel = TokenConstants.HiddenChannel;
				break;
			default:
				if (c == '-' || (c >= '0' && c <= '9'))
				{
					ReadNumber();
					type = NUMBER;
				}
				else if (c >= 'a' && c <= 'z')
				{
					// The whole lowercase run is read before it is checked, so "nulls" fails as a
					// literal instead of matching null. An uppercase start such as True falls to
					// the unexpected-character error.
					while (_input.LA(1) >= 'a' && _input.LA(1) <= 'z')
						Consume();
					string word = _input.GetText(Antlr4.Runtime.Misc.Interval.Of(start, _input.Index - 1));
					type = word switch
					{
						"true" => TRUE,
						"false" => FALSE,
						"null" => NULL,
						_ => throw Error("Unexpected literal '" + word + "'", line, column)
					};
				}
				else
				{
					throw Error("Unexpected character '" + (char)c + "'", line, column);
				}
				break;
		}

		// Text is left null, so the token reads it from the input between start and the last
		// consumed index.
		return TokenFactory.Create(_source, type, null, channel, start, _input.Index - 1, line, column);
	}

	private static bool IsWhitespace(int c) => c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\uFEFF';

	private void Consume()
	{
		// A newline moves to the next line at column 0; any other character, tab included, adds
		// one column.
		if (_input.LA(1) == '\n')
		{
			_line++;
			_column = 0;
		}
		else
		{
			_column++;
		}
		_input.Consume();
	}

	private void ReadString()
	{
		int line = _line, column = _column;
		Consume(); // opening quote
		while (true)
		{
			int c = _input.LA(1);
			// A raw newline inside a string is rejected, and the error points at the opening quote
			// rather than at the failure.
			if (c == IntStreamConstants.EOF || c == '\n')
				throw Error("Unterminated string", line, column);
			Consume();
			if (c == '"')
				return;
			// A backslash consumes the next character as well, so an escaped quote does not close
			// the string.
			if (c == '\\')
			{
				if (_input.LA(1) == IntStreamConstants.EOF)
					throw Error("Unterminated string", line, column);
				Consume();
			}
		}
	}

	private void ReadNumber()
	{
		if (_input.LA(1) == '-')
			Consume();
		while (IsNumberChar(_input.LA(1)))
			Consume();
	}

	/// <summary>
	/// The shape is not checked here: after the optional sign, any run of these characters becomes
	/// one NUMBER, e.g. 1.5e+3.
	/// </summary>
	private static bool IsNumberChar(int c) => (c >= '0' && c <= '9') || c == '.' || c == 'e' || c == 'E' || c == '+' || c == '-';

	private static FormatException Error(string message, int line, int column)
	{
		return new FormatException(message + " in the adaptive card template at line " + line + ", column " + (column + 1) + ".");
	}
}
