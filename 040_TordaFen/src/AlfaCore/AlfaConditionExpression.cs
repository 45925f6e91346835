using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuanoLix;


namespace AlfaCore
{
	/// <summary>
	/// Parses a condition's text into tokens and evaluates it against named parameter values.
	/// </summary>
	public class AlfaConditionExpression
	{
		public AlfaConditionDef Condition;
		public string OwnerName = "";
		private AlfaNameValueCollection ParamValues = new AlfaNameValueCollection();

		public AlfaConditionExpression(AlfaConditionDef aDef, string ownerName)
		{
			Condition = aDef;
			OwnerName = ownerName;
		}

		private void ThrowSyntaxException()
		{
			throw new AlfaSolutionException(String.Format(Tr.Translate("Syntax error in condition {0} defined on {1}. Please contact your solution designer."), Condition.Name, this.OwnerName));
		}

		/// <summary>
		/// Converts a string of boolean parametrised expressions into an
		/// ordered list of tokens in their original (infix) order.
		/// 
		/// The results of this processing are intended for use by the Evaluate() method of this
		/// class.
		///</summary>
		/// <returns>Ordered list of parsed boolean expression tokens.</returns>

		public List<AEMF_ExprToken> Parse()
		{
			List<AEMF_ExprToken> list = new List<AEMF_ExprToken>();

			using (StringReader r = new StringReader(Condition.Content))
			{
				// Read the input stream until we reach EOF or a special token, then repeat the process.
				AEMF_ExprToken prevToken = null;
				// Loops until EXPR_END. NONE tokens, produced by spaces, are dropped and do not
				// become the previous token.
				do
				{
					AEMF_ExprToken tk = AEMF_ExprToken.GenTextToken(r, prevToken);
					if (tk.Type != AEMF_ExprToken.TokenType.NONE)
					{
						prevToken = tk;
						list.Add(tk);
					}
				}
				while (prevToken == null || prevToken.Type != AEMF_ExprToken.TokenType.EXPR_END);
			}
			return list;
		}

		/// <summary>
		/// Implements a parser that evaluates the provided condition in the context of a set of parameter values.
		/// </summary>
		/// <param name="tokens">Output of the Parse() method.</param>
		/// <returns>The boolean value of the condition in the provided parameter context.</returns>

		public bool Evaluate(List<AEMF_ExprToken> tokens, AlfaNameValueCollection paramValues)
		{
			// Kept in a field so the recursive Eval can read parameter values.
			this.ParamValues = paramValues;
			List<AEMF_ExprToken> rpnTokens = TransformToPolishNotation(tokens);
			List<AEMF_ExprToken>.Enumerator rpni = rpnTokens.GetEnumerator();
			rpni.MoveNext();
			AEMF_BoolExpr expr = Make(ref rpni);

			return Eval(expr);
		}

		/// <summary>
		/// Implements the Shunting yard algorithm that translates a set of infix notation tokens
		/// into an ordered set of tokens where operator precedence is respected in Reverse Polish Notation.
		/// </summary>
		/// <param name="infixTokenList">An iterator to the Tokens portion of the AlfaExpression structure.</param>
		/// <returns>Ordered list of token objects transformed to Reverse Polish Notation.</returns>

		private static List<AEMF_ExprToken> TransformToPolishNotation(List<AEMF_ExprToken> infixTokenList)
		{
			Queue<AEMF_ExprToken> polishNotationOutputQueue = new Queue<AEMF_ExprToken>();
			Stack<AEMF_ExprToken> operatorStack = new Stack<AEMF_ExprToken>();

			for (int i = 0; infixTokenList.Count > i; ++i)
			{
				AEMF_ExprToken currToken = infixTokenList[i];

				switch (currToken.Type)
				{
					case AEMF_ExprToken.TokenType.PARAMETER:
					case AEMF_ExprToken.TokenType.VALUE:
						polishNotationOutputQueue.Enqueue(currToken);
						break;
					case AEMF_ExprToken.TokenType.OPEN_PAREN:
					case AEMF_ExprToken.TokenType.UNARY_OP:
					case AEMF_ExprToken.TokenType.EQUALS:
					case AEMF_ExprToken.TokenType.IN:
					case AEMF_ExprToken.TokenType.BEGINS_WITH:
					case AEMF_ExprToken.TokenType.ENDS_WITH:
					case AEMF_ExprToken.TokenType.CONTAINS:
					case AEMF_ExprToken.TokenType.EMPTY:
					case AEMF_ExprToken.TokenType.GREATER_THAN:
					case AEMF_ExprToken.TokenType.GREATER_THAN_OR_EQUAL:
					case AEMF_ExprToken.TokenType.LESS_THAN:
					case AEMF_ExprToken.TokenType.LESS_THAN_OR_EQUAL:
						operatorStack.Push(currToken);
						break;
					case AEMF_ExprToken.TokenType.AND:
					case AEMF_ExprToken.TokenType.OR:
						while (operatorStack.Count > 0
							&& operatorStack.Peek().Type != AEMF_ExprToken.TokenType.OPEN_PAREN
							&& operatorStack.Peek().Type != AEMF_ExprToken.TokenType.AND
							&& operatorStack.Peek().Type != AEMF_ExprToken.TokenType.OR)
						{
							polishNotationOutputQueue.Enqueue(operatorStack.Pop());
						}
						operatorStack.Push(currToken);
						break;
					case AEMF_ExprToken.TokenType.CLOSE_PAREN:
						// A ')' without a matching '(' empties the stack and makes Peek throw
						// InvalidOperationException rather than a syntax error.
						while (operatorStack.Peek().Type != AEMF_ExprToken.TokenType.OPEN_PAREN)
						{
							polishNotationOutputQueue.Enqueue(operatorStack.Pop());
						}
						operatorStack.Pop(); //Pop the left paren.
						// A '!' directly before a parenthesised group is emitted right after that
						// group, so it applies to the whole group.
						if (operatorStack.Count > 0 && operatorStack.Peek().Type == AEMF_ExprToken.TokenType.UNARY_OP)
						{
							polishNotationOutputQueue.Enqueue(operatorStack.Pop()); // Pop the unary operator.
						}
						break;
				} //switch
			}

			while (operatorStack.Count > 0)
			{
				polishNotationOutputQueue.Enqueue(operatorStack.Pop());
			}
			// AND and OR first pop pending comparison and unary operators; otherwise grouping comes
			// from parentheses and push order. Reversing gives prefix order for Make, operator before
			// its operands.
			return polishNotationOutputQueue.Reverse().ToList();
		} //TransformToPolishNotation

		/// <summary>
		/// Recursive descent function that converts an ordered list of parameter and value symbols
		/// into a boolean expression by consuming the input sequence.	
		/// </summary>
		/// <param name="polishNotationTokens">Iterator to the input sequence.</param>
		/// <returns>The top node in the expression chain.</returns>
		private AEMF_BoolExpr Make(ref List<AEMF_ExprToken>.Enumerator polishNotationTokensEnumerator)
		{
			if (polishNotationTokensEnumerator.Current == null)
			{
				ThrowSyntaxException();
			}

			// Prefix order means the second operand in infix order is built first: for "@a ==
			// 'x'", Left is 'x' and Right is @a.
			AEMF_ExprToken.TokenType type = polishNotationTokensEnumerator.Current.Type;
			switch (type)
			{
				case AEMF_ExprToken.TokenType.PARAMETER:
				case AEMF_ExprToken.TokenType.VALUE:
					AEMF_BoolExpr param = AEMF_BoolExpr.CreateBoolVar(polishNotationTokensEnumerator.Current.Value);
					polishNotationTokensEnumerator.MoveNext();
					return param;
				case AEMF_ExprToken.TokenType.UNARY_OP:
				// EMPTY takes one operand.
				case AEMF_ExprToken.TokenType.EMPTY:
					polishNotationTokensEnumerator.MoveNext();
					AEMF_BoolExpr left2 = Make(ref polishNotationTokensEnumerator);
					return AEMF_BoolExpr.Create(type, left2);
				case AEMF_ExprToken.TokenType.NONE:
					return null;
				default:
					polishNotationTokensEnumerator.MoveNext();
					AEMF_BoolExpr left = Make(ref polishNotationTokensEnumerator);
					AEMF_BoolExpr right = Make(ref polishNotationTokensEnumerator);
					return AEMF_BoolExpr.Create(type, left, right);
			}
		}

		/// <summary>
		/// Recursive function that evaluates a boolean expression in the context of an unordered
		/// collection of initialized parameters.
		/// </summary>
		/// <param name="expr">A boolean expression whose root node represents the operator of a potentially complex condition.</param>
		/// <returns></returns>
		private bool Eval(AEMF_BoolExpr expr)
		{
			switch (expr.Op)
			{
				// Both sides of AND and OR are always evaluated; there is no short circuit.
				case AEMF_BoolExpr.BOP.NOT:
					if (expr.Left == null)
						ThrowSyntaxException();
					return !Eval(expr.Left);
				case AEMF_BoolExpr.BOP.OR:
					if (expr.Left == null || expr.Right == null)
						ThrowSyntaxException();
					bool o_left = Eval(expr.Left);
					bool o_right = Eval(expr.Right);
					return o_left || o_right;
				case AEMF_BoolExpr.BOP.AND:
					if (expr.Left == null || expr.Right == null)
						ThrowSyntaxException();
					bool a_left = Eval(expr.Left);
					bool a_right = Eval(expr.Right);
					return a_left && a_right;
				case AEMF_BoolExpr.BOP.EMPTY:
					string emptyVal = "";
					if (expr.Left != null)
						emptyVal = ParamValues[expr.Left.Value];

					if (emptyVal == null)
						emptyVal = "";
					return string.IsNullOrWhiteSpace(emptyVal);
				case AEMF_BoolExpr.BOP.EQUALS:
					if (expr.Left == null || expr.Right == null)
						ThrowSyntaxException();
					// Right holds the parameter name and Left the literal; the literal's outer
					// apostrophes are trimmed and the comparison is case-sensitive.
					string equalVal = ParamValues[expr.Right.Value];
					if (equalVal == null)
						equalVal = "";
					string comparedVal = expr.Left.Value.Trim('\'');
					return equalVal == comparedVal;
				case AEMF_BoolExpr.BOP.GREATER_THAN:
					if (expr.Left == null || expr.Right == null)
						ThrowSyntaxException();
					double greaterThanRight, greaterThanLeft;
					// Reads as "parameter > literal". The result is false if either side does not
					// parse, and parsing uses the current culture.
					return double.TryParse(ParamValues[expr.Right.Value], out greaterThanRight)
						&& double.TryParse(expr.Left.Value, out greaterThanLeft) && greaterThanRight > greaterThanLeft;
				case AEMF_BoolExpr.BOP.GREATER_THAN_OR_EQUAL:
					if (expr.Left == null || expr.Right == null)
						ThrowSyntaxException();
					double greaterThanEqualRight, greaterThanEqualLeft;
					return double.TryParse(ParamValues[expr.Right.Value], out greaterThanEqualRight)
						&& double.TryParse(expr.Left.Value, out greaterThanEqualLeft) && greaterThanEqualRight >= greaterThanEqualLeft;
				case AEMF_BoolExpr.BOP.LESS_THAN:
					if (expr.Left == null || expr.Right == null)
						ThrowSyntaxException();
					double lessThanRight, lessThanLeft;
					return double.TryParse(ParamValues[expr.Right.Value], out lessThanRight)
						&& double.TryParse(expr.Left.Value, out lessThanLeft) && lessThanRight < lessThanLeft;
				case AEMF_BoolExpr.BOP.LESS_THAN_OR_EQUAL:
					if (expr.Left == null || expr.Right == null)
						ThrowSyntaxException();
					double lessThanEqualRight, lessThanEqualLeft;
					return double.TryParse(ParamValues[expr.Right.Value], out lessThanEqualRight)
						&& double.TryParse(expr.Left.Value, out lessThanEqualLeft) && lessThanEqualRight <= lessThanEqualLeft;
				case AEMF_BoolExpr.BOP.BEGINS_WITH:
					if (expr.Left == null || expr.Right == null)
						ThrowSyntaxException();
					string beginsWithVal = ParamValues[expr.Right.Value];
					string beginsWith = expr.Left.Value.Trim('\'');
					// A missing or blank parameter is never matched, even against an empty
					// literal.
					return !string.IsNullOrWhiteSpace(beginsWithVal) && beginsWithVal.StartsWith(beginsWith);
				case AEMF_BoolExpr.BOP.ENDS_WITH:
					if (expr.Left == null || expr.Right == null)
						ThrowSyntaxException();
					string endsWithVal = ParamValues[expr.Right.Value];
					string endsWith = expr.Left.Value.Trim('\'');
					return !string.IsNullOrWhiteSpace(endsWithVal) && endsWithVal.EndsWith(endsWith);
				case AEMF_BoolExpr.BOP.CONTAINS:
					if (expr.Left == null || expr.Right == null)
						ThrowSyntaxException();
					string contains = ParamValues[expr.Right.Value];
					string containsAny = expr.Left.Value.Trim('\'');
					return !string.IsNullOrWhiteSpace(contains) && contains.Contains(containsAny);
				case AEMF_BoolExpr.BOP.IN_LIST:
					if (expr.Left == null || expr.Right == null)
						ThrowSyntaxException();
					string val = ParamValues[expr.Right.Value];
					// "['a', 'b']" becomes the items a and b. Items are split on commas, then
					// surrounding whitespace and apostrophes are trimmed.
					AlfaStrArray list = new AlfaStrArray(expr.Left.Value.TrimStart('[').TrimEnd(']'), ',');
					for (int i = 0; i < list.Count; i++)
						list[i] = list[i].Trim().Trim('\'');
					// A missing parameter gives null, which only matches when the list holds a
					// null.
					return list.Contains(val);
				default:
					ThrowSyntaxException();
					return false;
			}
		}
	}
}
