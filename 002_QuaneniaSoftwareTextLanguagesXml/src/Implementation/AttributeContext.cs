namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

/// <summary>
/// The <see cref="IXmlAttributeContext"/> built from an <see cref="XmlAttributeInfo"/>. An attribute without a
/// prefix takes the namespace of its element, so that it is matched by local name against the element's schema type.
/// </summary>
public class AttributeContext : IXmlAttributeContext
{
	/// <summary>Initializes a new instance of the <see cref="AttributeContext"/> class.</summary>
	/// <param name="info">The attribute found.</param>
	/// <param name="element">The element whose start tag holds the attribute, or <c>null</c>.</param>
	/// <param name="namespacePrefixMappings">The namespace URIs keyed by prefix, in scope at the element.</param>
	public AttributeContext(XmlAttributeInfo info, IXmlElementContext element, IDictionary<string, string> namespacePrefixMappings)
	{
		this.Element = element;
		this.NameSnapshotRange = info.GetTextRange();
		this.Name = this.NameSnapshotRange.IsDeleted ? string.Empty : (this.NameSnapshotRange.Text ?? string.Empty).Trim();

		XmlNameParts.Split(this.Name, out var prefix, out var localName);
		this.NamespacePrefix = prefix;
		if (prefix.Length == 0)
			this.Namespace = element != null ? element.Namespace : string.Empty;
		else
			this.Namespace = XmlNameParts.Resolve(namespacePrefixMappings, prefix);
		this.QualifiedName = new XmlQualifiedName(localName, this.Namespace);
	}

	/// <inheritdoc />
	public IXmlElementContext Element { get; private set; }

	/// <inheritdoc />
	public string Name { get; private set; }

	/// <inheritdoc />
	public string Namespace { get; private set; }

	/// <inheritdoc />
	public string NamespacePrefix { get; private set; }

	/// <inheritdoc />
	public XmlQualifiedName QualifiedName { get; private set; }

	/// <summary>Gets or sets the schema attribute that applies, or <c>null</c>.</summary>
	public XmlSchemaAttribute SchemaAttribute { get; set; }

	/// <inheritdoc />
	public TextSnapshotRange NameSnapshotRange { get; private set; }
}
