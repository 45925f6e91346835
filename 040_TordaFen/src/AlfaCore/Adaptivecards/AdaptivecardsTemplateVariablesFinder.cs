/*
 * Parses Adaptive Cards template JSON with an ANTLR lexer and parser and runs a visitor over the
 * resulting tree. It returns the visitor's PropertiesSchema tree, where each node holds the markup
 * range of its container object and its child nodes keyed by name.
 */
using System;
using System.Collections.Generic;
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using System.Text.Json;

namespace AlfaCore.Adaptivecards;

public class PropertiesSchema
{
	public Range ContainerObjectMarkupRange { get; }

	public PropertiesSchema(Range containerObjectMarkupRange)
	{
		ContainerObjectMarkupRange = containerObjectMarkupRange;
	}

	public Dictionary<string, PropertiesSchema> ChildProperties { get; } = new();

	public override string ToString()
	{
		return ContainerObjectMarkupRange.ToString() + " - " + base.ToString();
	}
}

public static class AdaptivecardsTemplateVariablesFinder
{
	public static PropertiesSchema FindAllVariables(string jsonSerializedObject)
	{
		var inputStream = new AntlrInputStream(jsonSerializedObject);
		var lexer = new AdaptiveCardsTemplateLexer(inputStream);
		var tokenStream = new CommonTokenStream(lexer);
		var parser = new AdaptiveCardsTemplateParser(tokenStream);
		// The visitor needs the full parse tree, so tree building is switched on before parsing
		// starts.
		parser.BuildParseTree = true;
		IParseTree tree = parser.json();
		VariablesFinderTemplateVisitor visitor = new VariablesFinderTemplateVisitor();
		visitor.Visit(tree);
		return visitor.GetTemplateVariables();
	}
}
