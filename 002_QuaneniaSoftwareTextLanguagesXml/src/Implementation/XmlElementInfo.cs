namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;

/// <summary>
/// An element found while an XML context is built, from the parse tree or from the tokens: its name range,
/// its end tag range, its attributes and the namespaces it declares.
/// </summary>
public class XmlElementInfo
{
	private readonly List<XmlAttributeInfo> attributes = new();
	private readonly Dictionary<string, string> namespaceDeclarations = new();
	private IAstNode astNode;
	private TextSnapshotRange elementTextRange;
	private TextSnapshotRange? endElementTextRange;
	private string name;

	/// <summary>Gets the AST node of the element, or <c>null</c> when it was found from the tokens only.</summary>
	public IAstNode GetAstNode()
	{
		return this.astNode;
	}

	/// <summary>Sets the AST node of the element.</summary>
	public void SetAstNode(IAstNode value)
	{
		this.astNode = value;
	}

	/// <summary>Gets the attributes of the start tag.</summary>
	public IList<XmlAttributeInfo> GetAttributes()
	{
		return this.attributes;
	}

	/// <summary>Gets the range of the name in the start tag.</summary>
	public TextSnapshotRange GetElementTextRange()
	{
		return this.elementTextRange;
	}

	/// <summary>Sets the range of the name in the start tag.</summary>
	public void SetElementTextRange(TextSnapshotRange value)
	{
		this.elementTextRange = value;
	}

	/// <summary>Gets the range of the end tag, or <c>null</c> when the element is not closed.</summary>
	public TextSnapshotRange? GetEndElementTextRange()
	{
		return this.endElementTextRange;
	}

	/// <summary>Sets the range of the end tag.</summary>
	public void SetEndElementTextRange(TextSnapshotRange? value)
	{
		this.endElementTextRange = value;
	}

	/// <summary>Gets the name; when none was set, the text of the name range.</summary>
	public string GetName()
	{
		if (this.name != null)
			return this.name;
		return this.elementTextRange.IsDeleted ? string.Empty : (this.elementTextRange.Text ?? string.Empty).Trim();
	}

	/// <summary>Sets the name.</summary>
	public void SetName(string value)
	{
		this.name = value;
	}

	/// <summary>Gets the namespaces the start tag declares, keyed by prefix (empty for the default namespace).</summary>
	public IDictionary<string, string> GetNamespaceDeclarations()
	{
		return this.namespaceDeclarations;
	}
}
