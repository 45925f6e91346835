using System;
using System.IO;
using System.Collections.Generic;

namespace AlfaCore
{
	/// <summary>
	/// One lexical token of a condition expression.
	/// </summary>
	public class AEMF_ExprToken
	{
		// characters that stop scanning for entire words [an array would've been more efficient]

		static List<char> sys_chars = new List<char>() { '(', ')', '!', '&', '|', '=', '<', '>', '@', ' ' };

		public enum TokenType { NONE, OPEN_PAREN, CLOSE_PAREN, UNARY_OP, AND, OR, EQUALS, IN, BEGINS_WITH, ENDS_WITH, CONTAINS, EMPTY, GREATER_THAN, GREATER_THAN_OR_EQUAL, LESS_THAN, LESS_THAN_OR_EQUAL, PARAMETER, VALUE, EXPR_END };

		public TokenType Type;
		public string Value;

		/// <summary>
		/// Scans the input stream character by character, for each reads the smallest sequence of characters
		/// that can be translated into a special token such as symbols or operators.
		/// </summary>
		/// <param name="s">Input stream of a stringified form of a standard boolean algebra expression.</param>
		/// <returns>A special token if present in the stream, EXPR_END if stream is EOF.</returns>
		public static AEMF_ExprToken GenTextToken(StringReader s, AEMF_ExprToken aPrevToken)
		{
			AEMF_ExprToken token = new AEMF_ExprToken();
			int c = s.Read();
			if (c == -1)
			{
				token.Type = AEMF_ExprToken.TokenType.EXPR_END;
				token.Value = "";
				return token;
			}

			string value = "";

			char next = Convert.ToChar(c);
			switch (next)
			{
				case '(':
					token.Type = AEMF_ExprToken.TokenType.OPEN_PAREN;
					token.Value = "(";
					break;
				case ')':
					token.Type = AEMF_ExprToken.TokenType.CLOSE_PAREN;
					token.Value = ")";
					break;
				case '!':
					token.Type = AEMF_ExprToken.TokenType.UNARY_OP;
					token.Value = "!";
					break;
				case '&':
					token.Type = AEMF_ExprToken.TokenType.AND;
					token.Value = "AND";
					break;
				case '|':
					token.Type = AEMF_ExprToken.TokenType.OR;
					token.Value = "OR";
					break;
				case '=':
					c = s.Peek();  // does not move stream forward
					if (c == -1)
						throw new AlfaCoreException("Syntax error");
					next = Convert.ToChar(c);
					if (next == '=')
					{
						s.Read();  // consume double '=' else throw exception
						token.Type = AEMF_ExprToken.TokenType.EQUALS;
						token.Value = "=";
					}
					else if (aPrevToken != null && aPrevToken.Type == TokenType.UNARY_OP)
					{
						token.Type = AEMF_ExprToken.TokenType.EQUALS;
						token.Value = "=";
					}
					else
						throw new AlfaCoreException("Syntax error"); // non-if, non-function '=' chars are not allowed in conditions
					break;
				case '<':
					c = s.Peek();
					if (c == -1)
						throw new AlfaCoreException("Syntax error");
					next = Convert.ToChar(c);
					if (next == '=')
					{
						s.Read();
						token.Type = AEMF_ExprToken.TokenType.LESS_THAN_OR_EQUAL;
						token.Value = "<=";
					}
					else
					{
						token.Type = AEMF_ExprToken.TokenType.LESS_THAN;
						token.Value = "<";
					}
					break;
				case '>':
					c = s.Peek();
					if (c == -1)
						throw new AlfaCoreException("Syntax error");
					next = Convert.ToChar(c);
					if (next == '=')
					{
						s.Read();
						token.Type = AEMF_ExprToken.TokenType.GREATER_THAN_OR_EQUAL;
						token.Value = ">=";
					}
					else
					{
						token.Type = AEMF_ExprToken.TokenType.GREATER_THAN;
						token.Value = ">";
					}
					break;
				case '@': // same as parameter
					value += next;
					// Reads up to the next stop character; '@' is kept in the name used to look up
					// ParamValues.
					while ((s.Peek() != -1) && (!(sys_chars.Contains(Convert.ToChar(s.Peek())))))
					{
						value += Convert.ToChar(s.Read());
					}
					token.Type = AEMF_ExprToken.TokenType.PARAMETER;
					token.Value = value.Trim();
					break;
				case '\'':
					value += next;
					bool foundEndingIdentifier = false;
					while (s.Peek() != -1)
					{
						char ch = Convert.ToChar(s.Peek());
						// A doubled apostrophe stays in the value, so 'it''s' reads as one
						// literal. It is not collapsed to a single apostrophe.
						if (foundEndingIdentifier && ch != '\'') // this will allow escaping the ' character inside value by replacing it with '' double apostrophe
							break;
						value += Convert.ToChar(s.Read());
						foundEndingIdentifier = ch == '\'' && !foundEndingIdentifier;
					}
					value = value.TrimEnd();
					if (!value.EndsWith("'"))
						throw new AlfaCoreException("Syntax error");
					token.Type = AEMF_ExprToken.TokenType.VALUE;
					token.Value = value;
					break;
				case '[':
					/* Expecting
					 * [variable_reference, 'literal_value2', 'literal_value3'] syntax, scan further into value until list-end ']' char
					 */
					value += next;
					// A list literal is only allowed straight after IN. It runs to the first ']',
					// so items cannot contain ']'.
					if (aPrevToken == null || aPrevToken.Type != TokenType.IN)
						throw new AlfaCoreException("Syntax error");

					while (s.Peek() != -1)
					{
						next = Convert.ToChar(s.Read());
						value += next;
						if (next == ']')
							break;
					}
					value = value.TrimEnd();
					if (!value.EndsWith("]"))
						throw new AlfaCoreException("Syntax error");

					token.Type = AEMF_ExprToken.TokenType.VALUE;
					token.Value = value;
					break;
				case ' ':
					// Whitespace yields a NONE token, which Parse discards.
					break;
				default:
					// Multi-word symbols, such as readable functions, must be handled using a while-loop.
					value += next;
					while ((s.Peek() != -1) && (!(sys_chars.Contains(Convert.ToChar(s.Peek())))))
					{
						value += Convert.ToChar(s.Read());
					}
					// Register value types and convert human-readable textual form into symbols
					value = value.TrimEnd();
					// Keywords match enum names ignoring case, so "begins_with" and "Contains" are
					// recognised. Any other word becomes a literal value.
					if (value.Equals(TokenType.BEGINS_WITH.ToString(), StringComparison.InvariantCultureIgnoreCase))
					{
						token.Type = AEMF_ExprToken.TokenType.BEGINS_WITH;
					}
					else if (value.Equals(TokenType.ENDS_WITH.ToString(), StringComparison.InvariantCultureIgnoreCase))
					{
						token.Type = AEMF_ExprToken.TokenType.ENDS_WITH;
					}
					else if (value.Equals(TokenType.IN.ToString(), StringComparison.InvariantCultureIgnoreCase))
					{
						token.Type = AEMF_ExprToken.TokenType.IN;
					}
					else if (value.Equals(TokenType.CONTAINS.ToString(), StringComparison.InvariantCultureIgnoreCase))
					{
						token.Type = AEMF_ExprToken.TokenType.CONTAINS;
					}
					else if (value.Equals(TokenType.EMPTY.ToString(), StringComparison.InvariantCultureIgnoreCase))
					{
						token.Type = AEMF_ExprToken.TokenType.EMPTY;
					}
					else
					{
						token.Type = AEMF_ExprToken.TokenType.VALUE; //Validate later
					}
					token.Value = value;
					break;
			} // switch


			// Check syntax
			if (token.IsFunction())
			{
				// Every comparison must follow a parameter or '!'. For example "'x' == @a" fails.
				if (aPrevToken == null || !aPrevToken.IsFunctionLeft())
					throw new AlfaCoreException("Syntax error: " + value);
			}

			if (token.Type == AEMF_ExprToken.TokenType.VALUE)
			{
				// A literal must directly follow a comparison keyword, so bare words elsewhere are
				// rejected.
				if (aPrevToken == null || !aPrevToken.IsFunction())
					throw new AlfaCoreException("Syntax error: " + value);
			}

			return token;
		}


		public bool IsFunctionLeft()
		{
			return this.Type == TokenType.PARAMETER || this.Type == TokenType.UNARY_OP;
		}

		private bool IsFunction()
		{
			return this.Type == TokenType.BEGINS_WITH || this.Type == TokenType.CONTAINS
				 || this.Type == TokenType.EMPTY || this.Type == TokenType.ENDS_WITH
				 || this.Type == TokenType.EQUALS || this.Type == TokenType.GREATER_THAN
				 || this.Type == TokenType.GREATER_THAN_OR_EQUAL || this.Type == TokenType.IN
				 || this.Type == TokenType.LESS_THAN || this.Type == TokenType.LESS_THAN_OR_EQUAL;
		}

		private bool IsOperator()
		{
			return this.Type != TokenType.EXPR_END && this.Type != TokenType.PARAMETER && this.Type != TokenType.VALUE;
		}

		public override string ToString()
		{
			if (string.IsNullOrWhiteSpace(this.Value))
			{
				return this.Type.ToString();
			}
			return this.Type.ToString() + "[" + this.Value + "]";
		}
	}
}
