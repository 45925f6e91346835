using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

/// <summary>Represents a context used throughout the course of an XML language parse operation.</summary>
public class XmlParserContext
{
	/// <summary>
	/// Holds open element nodes in nesting order, so the innermost element sits on top.
	/// </summary>
	private Stack<IAstNode> elementStack;

	private bool isWellFormed;

	/// <summary>Gets the stack of open elements.</summary>
	public Stack<IAstNode> ElementStack => elementStack;

	/// <summary>Gets or sets whether the parsed document is well-formed.</summary>
	public bool IsWellFormed
	{
		get
		{
			return isWellFormed;
		}
		set
		{
			isWellFormed = value;
		}
	}

	/// <summary>Initializes a new instance of the <see cref="XmlParserContext" /> class.</summary>
	public XmlParserContext()
	{
		elementStack = new Stack<IAstNode>();
		// A document starts well-formed; parsing may only clear this, and the parser base combines
		// it with the error check.
		IsWellFormed = true;
	}
}
