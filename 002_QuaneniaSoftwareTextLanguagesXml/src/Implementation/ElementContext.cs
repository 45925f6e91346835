namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

/// <summary>
/// The <see cref="IXmlElementContext"/> built from an <see cref="XmlElementInfo"/>: the element's own namespace
/// declarations are added to the running prefix mappings, then its name and attributes are resolved against them.
/// </summary>
public class ElementContext : IXmlElementContext
{
	private readonly Dictionary<XmlQualifiedName, IXmlAttributeContext> attributes = new();

	/// <summary>Initializes a new instance of the <see cref="ElementContext"/> class.</summary>
	/// <param name="info">The element found.</param>
	/// <param name="namespacePrefixMappings">The namespace URIs keyed by prefix, in scope at the element; the element's declarations are added to it.</param>
	public ElementContext(XmlElementInfo info, IDictionary<string, string> namespacePrefixMappings)
	{
		foreach (var item in info.GetNamespaceDeclarations())
			namespacePrefixMappings[item.Key] = item.Value;

		this.StartTagNameSnapshotRange = info.GetElementTextRange();
		this.EndTagSnapshotRange = info.GetEndElementTextRange();
		this.Name = info.GetName();

		XmlNameParts.Split(this.Name, out var prefix, out var localName);
		this.NamespacePrefix = prefix;
		this.Namespace = XmlNameParts.Resolve(namespacePrefixMappings, prefix);
		this.QualifiedName = new XmlQualifiedName(localName, this.Namespace);

		foreach (var attributeInfo in info.GetAttributes())
		{
			AttributeContext attribute = new(attributeInfo, this, namespacePrefixMappings);
			this.attributes[attribute.QualifiedName] = attribute;
		}
	}

	/// <inheritdoc />
	public IDictionary<XmlQualifiedName, IXmlAttributeContext> Attributes
	{
		get { return this.attributes; }
	}

	/// <inheritdoc />
	public TextSnapshotRange? EndTagSnapshotRange { get; private set; }

	/// <inheritdoc />
	public string Name { get; private set; }

	/// <inheritdoc />
	public string Namespace { get; private set; }

	/// <inheritdoc />
	public string NamespacePrefix { get; private set; }

	/// <inheritdoc />
	public XmlQualifiedName QualifiedName { get; private set; }

	/// <summary>Gets or sets the schema element that applies, or <c>null</c>.</summary>
	public XmlSchemaElement SchemaElement { get; set; }

	/// <inheritdoc />
	public TextSnapshotRange StartTagNameSnapshotRange { get; private set; }
}
