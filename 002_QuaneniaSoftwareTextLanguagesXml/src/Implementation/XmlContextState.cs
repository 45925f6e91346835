namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

using System.Collections.Generic;

/// <summary>
/// The <see cref="IXmlContext"/> that <see cref="XmlContextFactory"/> fills in step by step.
/// </summary>
public class XmlContextState : IXmlContext
{
	/// <summary>Initializes a new instance of the <see cref="XmlContextState"/> class.</summary>
	/// <param name="snapshotOffset">The offset the context is built for.</param>
	/// <param name="schemaResolver">The schema resolver of the language, or <c>null</c>.</param>
	public XmlContextState(TextSnapshotOffset snapshotOffset, IXmlSchemaResolver schemaResolver)
	{
		this.SnapshotOffset = snapshotOffset;
		this.SchemaResolver = schemaResolver;
		this.Type = XmlContextType.Default;
	}

	/// <inheritdoc />
	public IList<IXmlElementContext> ElementHierarchy { get; set; }

	/// <inheritdoc />
	public TextSnapshotRange? InitializationSnapshotRange { get; set; }

	/// <inheritdoc />
	public IDictionary<string, string> NamespaceDeclarations { get; set; }

	/// <inheritdoc />
	public IXmlSchemaResolver SchemaResolver { get; private set; }

	/// <inheritdoc />
	public TextSnapshotOffset SnapshotOffset { get; private set; }

	/// <inheritdoc />
	public IXmlAttributeContext TargetAttribute { get; set; }

	/// <inheritdoc />
	public IXmlElementContext TargetElement { get; set; }

	/// <inheritdoc />
	public XmlContextType Type { get; set; }
}
