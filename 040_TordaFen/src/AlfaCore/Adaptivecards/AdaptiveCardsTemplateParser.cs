/*
 * Parses the lexer's tokens by recursive descent. json calls ParseValue, which branches on the
 * next token type into ParseObj or ParseArray, and these call back into ParsePair and ParseValue
 * for nested content. Each rule method opens its context with Begin, adds children as it goes and
 * closes with End, so Start and Stop bracket the tokens the rule used. No rule accepts WS, so the
 * token stream must already keep hidden-channel whitespace out of LA and LT. The first mismatch
 * throws; there is no recovery.
 */
using System;
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;

namespace AlfaCore.Adaptivecards;

/// <summary>
/// Recursive-descent parser for adaptive-card templates (JSON). Rules:
/// json: value EOF; obj: '{' (pair (',' pair)*)? '}'; pair: STRING ':' value;
/// array: '[' (value (',' value)*)? ']'; value: STRING | NUMBER | obj | array | true | false | null.
/// Builds ParserRuleContext trees with TerminalNodeImpl leaves; throws FormatException on a syntax error.
/// </summary>
public class AdaptiveCardsTemplateParser
{
	public const int RULE_json = 0;
	public const int RULE_obj = 1;
	public const int RULE_pair = 2;
	public const int RULE_array = 3;
	public const int RULE_value = 4;

	private readonly ITokenStream _input;

	public AdaptiveCardsTemplateParser(ITokenStream input)
	{
		_input = input ?? throw new ArgumentNullException(nameof(input));
	}

	/// <summary>When false, the rule contexts are returned without their children.</summary>
	public bool BuildParseTree { get; set; } = true;

	public class JsonContext : ParserRuleContext
	{
		public JsonContext() : base(null, -1) { }
		public override int RuleIndex => RULE_json;
		public ValueContext value() => GetRuleContext<ValueContext>(0);
	}

	public class ObjContext : ParserRuleContext
	{
		public ObjContext(ParserRuleContext parent) : base(parent, -1) { }
		public override int RuleIndex => RULE_obj;
		public PairContext[] pair() => GetRuleContexts<PairContext>();
	}

	public class PairContext : ParserRuleContext
	{
		public PairContext(ParserRuleContext parent) : base(parent, -1) { }
		public override int RuleIndex => RULE_pair;
		/// <summary>
		/// Only the key is found here, because the value's string token sits under the nested
		/// ValueContext, not directly in the pair.
		/// </summary>
		public ITerminalNode STRING() => GetToken(AdaptiveCardsTemplateLexer.STRING, 0);
		public ValueContext value() => GetRuleContext<ValueContext>(0);
	}

	public class ArrayContext : ParserRuleContext
	{
		public ArrayContext(ParserRuleContext parent) : base(parent, -1) { }
		public override int RuleIndex => RULE_array;
		public ValueContext[] value() => GetRuleContexts<ValueContext>();
	}

	public class ValueContext : ParserRuleContext
	{
		public ValueContext(ParserRuleContext parent) : base(parent, -1) { }
		public override int RuleIndex => RULE_value;
		/// <summary>
		/// Null when the value is a number, literal, object or array.
		/// </summary>
		public ITerminalNode STRING() => GetToken(AdaptiveCardsTemplateLexer.STRING, 0);
		public ObjContext obj() => GetRuleContext<ObjContext>(0);
		public ArrayContext array() => GetRuleContext<ArrayContext>(0);
	}

	public JsonContext json()
	{
		var ctx = new JsonContext();
		Begin(ctx);
		Add(ctx, ParseValue(ctx));
		// The EOF terminal is added as a child and becomes Stop. json never calls End, so its Stop
		// stays that EOF token.
		Match(ctx, TokenConstants.EOF);
		return ctx;
	}

	private ValueContext ParseValue(ParserRuleContext parent)
	{
		var ctx = new ValueContext(parent);
		Begin(ctx);
		switch (_input.LA(1))
		{
			case AdaptiveCardsTemplateLexer.LBRACE:
				Add(ctx, ParseObj(ctx));
				break;
			case AdaptiveCardsTemplateLexer.LBRACK:
				Add(ctx, ParseArray(ctx));
				break;
			case AdaptiveCardsTemplateLexer.STRING:
			case AdaptiveCardsTemplateLexer.NUMBER:
			case AdaptiveCardsTemplateLexer.TRUE:
			case AdaptiveCardsTemplateLexer.FALSE:
			case AdaptiveCardsTemplateLexer.NULL:
				// Passing the current type as the expected one makes this match always succeed; it
				// only records and consumes the scalar.
				Match(ctx, _input.LA(1));
				break;
			default:
				throw SyntaxError("a value");
		}
		End(ctx);
		return ctx;
	}

	private ObjContext ParseObj(ParserRuleContext parent)
	{
		var ctx = new ObjContext(parent);
		Begin(ctx);
		Match(ctx, AdaptiveCardsTemplateLexer.LBRACE);
		// An empty {} skips the pairs. A trailing comma fails: after ',' ParsePair requires a
		// STRING, so {"a":1,} throws at '}'.
		if (_input.LA(1) != AdaptiveCardsTemplateLexer.RBRACE)
		{
			Add(ctx, ParsePair(ctx));
			while (_input.LA(1) == AdaptiveCardsTemplateLexer.COMMA)
			{
				Match(ctx, AdaptiveCardsTemplateLexer.COMMA);
				Add(ctx, ParsePair(ctx));
			}
		}
		Match(ctx, AdaptiveCardsTemplateLexer.RBRACE);
		End(ctx);
		return ctx;
	}

	private PairContext ParsePair(ParserRuleContext parent)
	{
		var ctx = new PairContext(parent);
		Begin(ctx);
		Match(ctx, AdaptiveCardsTemplateLexer.STRING);
		Match(ctx, AdaptiveCardsTemplateLexer.COLON);
		Add(ctx, ParseValue(ctx));
		End(ctx);
		return ctx;
	}

	private ArrayContext ParseArray(ParserRuleContext parent)
	{
		var ctx = new ArrayContext(parent);
		Begin(ctx);
		Match(ctx, AdaptiveCardsTemplateLexer.LBRACK);
		// [] skips the values; [1,] fails in ParseValue at ']' with "expected a value".
		if (_input.LA(1) != AdaptiveCardsTemplateLexer.RBRACK)
		{
			Add(ctx, ParseValue(ctx));
			while (_input.LA(1) == AdaptiveCardsTemplateLexer.COMMA)
			{
				Match(ctx, AdaptiveCardsTemplateLexer.COMMA);
				Add(ctx, ParseValue(ctx));
			}
		}
		Match(ctx, AdaptiveCardsTemplateLexer.RBRACK);
		End(ctx);
		return ctx;
	}

	private void Begin(ParserRuleContext ctx)
	{
		ctx.Start = _input.LT(1);
	}

	private void End(ParserRuleContext ctx)
	{
		// LT(-1) is the last token consumed, so Stop is the rule's final token.
		ctx.Stop = _input.LT(-1);
	}

	private void Add(ParserRuleContext parent, ParserRuleContext child)
	{
		// With BuildParseTree false, children are dropped, so accessors such as value() and pair()
		// return null or empty.
		if (BuildParseTree)
			parent.AddChild(child);
	}

	private void Match(ParserRuleContext ctx, int tokenType)
	{
		IToken token = _input.LT(1);
		if (token.Type != tokenType)
			throw SyntaxError(tokenType == TokenConstants.EOF ? "the end of the template" : "token type " + tokenType);
		if (BuildParseTree)
			ctx.AddChild(new TerminalNodeImpl(token) { Parent = ctx });
		ctx.Stop = token;
		// EOF is never consumed, which leaves the stream at its end.
		if (tokenType != TokenConstants.EOF)
			_input.Consume();
	}

	private FormatException SyntaxError(string expected)
	{
		IToken token = _input.LT(1);
		// The token column is 0-based, so 1 is added. An EOF token from AdaptiveCardsTemplateLexer
		// shows as <EOF>.
		return new FormatException("Syntax error in the adaptive card template at line " + token.Line + ", column " + (token.Column + 1)
			+ ": expected " + expected + " but found '" + token.Text + "'.");
	}
}
