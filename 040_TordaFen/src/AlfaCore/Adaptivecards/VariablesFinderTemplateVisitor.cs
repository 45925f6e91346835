using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;

namespace AlfaCore.Adaptivecards;

/// <summary>
/// Walks an adaptive-card template parse tree and collects every bound property path of the
/// ${...} expressions into a PropertiesSchema tree. "$root." paths start at the root, other paths
/// at the current data scope, which "$data": "${path}" moves for the object holding it. Each
/// schema node keeps the markup range of the innermost object where it was first bound.
/// </summary>
public class VariablesFinderTemplateVisitor : AbstractParseTreeVisitor<object>
{
	private readonly Stack<PropertiesSchema> _scopes = new();
	private readonly Stack<Range> _containers = new();
	private PropertiesSchema? _root;

	/// <summary>The collected variables; empty when nothing was visited.</summary>
	public PropertiesSchema GetTemplateVariables()
	{
		return _root ?? new PropertiesSchema(default);
	}

	public override object VisitChildren(IRuleNode node)
	{
		switch (node)
		{
			case AdaptiveCardsTemplateParser.JsonContext json:
				VisitJson(json);
				return null!;
			case AdaptiveCardsTemplateParser.ObjContext obj:
				VisitObj(obj);
				return null!;
			case AdaptiveCardsTemplateParser.ValueContext value when value.STRING() != null:
				FindVariables(value.STRING().Symbol);
				return null!;
			default:
				return base.VisitChildren(node);
		}
	}

	private void VisitJson(AdaptiveCardsTemplateParser.JsonContext json)
	{
		ParserRuleContext content = (ParserRuleContext?)json.value() ?? json;
		Range range = RangeOf(content);
		_root = new PropertiesSchema(range);
		_scopes.Push(_root);
		_containers.Push(range);
		base.VisitChildren(json);
		_containers.Pop();
		_scopes.Pop();
	}

	private void VisitObj(AdaptiveCardsTemplateParser.ObjContext obj)
	{
		_containers.Push(RangeOf(obj));
		PropertiesSchema? dataScope = null;
		foreach (var pair in obj.pair())
		{
			if (pair.STRING() == null || Unquote(pair.STRING().Symbol.Text) != "$data")
				continue;
			var value = pair.value();
			if (value?.STRING() == null)
				continue;
			// "$data": "${path}" binds the object to that path: the bindings inside are relative to it.
			foreach (string expression in BindingExpressions(Unquote(value.STRING().Symbol.Text)))
			{
				List<(bool FromRoot, List<string> Path)> paths = PropertyPaths(expression);
				if (paths.Count > 0)
					dataScope = AddPath(paths[0]);
				for (int i = 1; i < paths.Count; i++)
					AddPath(paths[i]);
			}
		}

		if (dataScope != null)
			_scopes.Push(dataScope);
		foreach (var pair in obj.pair())
		{
			if (pair.STRING() != null && Unquote(pair.STRING().Symbol.Text) == "$data")
				continue;
			pair.value()?.Accept(this);
		}
		if (dataScope != null)
			_scopes.Pop();
		_containers.Pop();
	}

	private void FindVariables(IToken stringToken)
	{
		foreach (string expression in BindingExpressions(Unquote(stringToken.Text)))
			foreach (var path in PropertyPaths(expression))
				AddPath(path);
	}

	private PropertiesSchema? AddPath((bool FromRoot, List<string> Path) path)
	{
		if (path.Path.Count == 0)
			return path.FromRoot ? _root : _scopes.Peek();
		PropertiesSchema node = path.FromRoot ? _root! : _scopes.Peek();
		foreach (string name in path.Path)
		{
			if (!node.ChildProperties.TryGetValue(name, out PropertiesSchema? child))
			{
				child = new PropertiesSchema(_containers.Peek());
				node.ChildProperties.Add(name, child);
			}
			node = child;
		}
		return node;
	}

	private static Range RangeOf(ParserRuleContext ctx)
	{
		if (ctx.Start == null || ctx.Stop == null || ctx.Stop.StopIndex < ctx.Start.StartIndex)
			return default;
		return new Range(ctx.Start.StartIndex, ctx.Stop.StopIndex + 1);
	}

	private static string Unquote(string tokenText)
	{
		try
		{
			return JsonSerializer.Deserialize<string>(tokenText) ?? string.Empty;
		}
		catch (JsonException)
		{
			return tokenText.Trim('"');
		}
	}

	/// <summary>The texts between "${" and the matching "}" (braces inside quotes are skipped).</summary>
	private static IEnumerable<string> BindingExpressions(string text)
	{
		int index = 0;
		while ((index = text.IndexOf("${", index, StringComparison.Ordinal)) >= 0)
		{
			int start = index + 2;
			int depth = 1;
			char quote = '\0';
			int i = start;
			for (; i < text.Length && depth > 0; i++)
			{
				char c = text[i];
				if (quote != '\0')
				{
					if (c == quote) quote = '\0';
				}
				else if (c == '\'' || c == '"') quote = c;
				else if (c == '{') depth++;
				else if (c == '}') depth--;
			}
			if (depth != 0)
				yield break;
			yield return text.Substring(start, i - 1 - start);
			index = i;
		}
	}

	/// <summary>
	/// The property paths an expression reads: identifier chains joined by '.' or ['name'];
	/// numeric or computed indexes are skipped (items[0].name reads items.name), function names,
	/// literals and the $index/$host/$when keywords are not properties. "$root" starts at the root,
	/// "$data" at the current scope.
	/// </summary>
	private static List<(bool FromRoot, List<string> Path)> PropertyPaths(string expression)
	{
		var result = new List<(bool, List<string>)>();
		int i = 0;
		while (i < expression.Length)
		{
			char c = expression[i];
			if (c == '\'' || c == '"')
			{
				i = SkipQuoted(expression, i);
				continue;
			}
			if (char.IsDigit(c))
			{
				while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '.')) i++;
				continue;
			}
			if (!IsIdentStart(c))
			{
				i++;
				continue;
			}

			string first = ReadIdent(expression, ref i);
			int afterFirst = SkipSpaces(expression, i);
			if (afterFirst < expression.Length && expression[afterFirst] == '(')
			{
				i = afterFirst + 1; // function call: its arguments are read on
				continue;
			}
			if (first == "true" || first == "false" || first == "null" || first == "$index" || first == "$host" || first == "$when")
				continue;

			bool fromRoot = first == "$root";
			var path = new List<string>();
			if (!fromRoot && first != "$data")
				path.Add(first);
			var indexExpressions = new List<string>();
			while (i < expression.Length)
			{
				if (expression[i] == '.' && i + 1 < expression.Length && IsIdentStart(expression[i + 1]))
				{
					i++;
					path.Add(ReadIdent(expression, ref i));
				}
				else if (expression[i] == '[')
				{
					int close = FindClosingBracket(expression, i);
					string inner = expression.Substring(i + 1, close - i - 1).Trim();
					if (inner.Length >= 2 && (inner[0] == '\'' || inner[0] == '"') && inner[inner.Length - 1] == inner[0])
						path.Add(inner.Substring(1, inner.Length - 2));
					else
						indexExpressions.Add(inner);
					i = Math.Min(close + 1, expression.Length);
				}
				else
					break;
			}
			result.Add((fromRoot, path));
			foreach (string inner in indexExpressions)
				result.AddRange(PropertyPaths(inner));
		}
		return result;
	}

	private static bool IsIdentStart(char c) => char.IsLetter(c) || c == '_' || c == '$' || c == '@';

	private static string ReadIdent(string s, ref int i)
	{
		var sb = new StringBuilder();
		sb.Append(s[i++]);
		while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$'))
			sb.Append(s[i++]);
		return sb.ToString();
	}

	private static int SkipSpaces(string s, int i)
	{
		while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		return i;
	}

	private static int SkipQuoted(string s, int i)
	{
		char quote = s[i++];
		while (i < s.Length && s[i] != quote) i++;
		return i + 1;
	}

	private static int FindClosingBracket(string s, int open)
	{
		int depth = 0;
		for (int i = open; i < s.Length; i++)
		{
			if (s[i] == '\'' || s[i] == '"') { i = SkipQuoted(s, i) - 1; continue; }
			if (s[i] == '[') depth++;
			else if (s[i] == ']' && --depth == 0) return i;
		}
		return s.Length;
	}
}
