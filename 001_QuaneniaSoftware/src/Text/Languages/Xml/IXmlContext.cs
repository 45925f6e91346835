using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Describes the XML context at an offset: where the offset stands, the enclosing elements and the schema that applies.</summary>
	public interface IXmlContext
	{
		/// <summary>Gets the elements that enclose the offset, outermost first.</summary>
		IList<IXmlElementContext> ElementHierarchy { get; }

		/// <summary>Gets the text range that the context was built from (the name or value being typed), if any.</summary>
		TextSnapshotRange? InitializationSnapshotRange { get; }

		/// <summary>Gets the declared namespaces, keyed by namespace URI, each with its prefix (empty for the default namespace).</summary>
		IDictionary<string, string> NamespaceDeclarations { get; }

		/// <summary>Gets the schema resolver of the language, or <c>null</c> when there is none.</summary>
		IXmlSchemaResolver SchemaResolver { get; }

		/// <summary>Gets the offset the context was built for.</summary>
		TextSnapshotOffset SnapshotOffset { get; }

		/// <summary>Gets the attribute at the offset, or <c>null</c>.</summary>
		IXmlAttributeContext TargetAttribute { get; }

		/// <summary>Gets the element whose start tag holds the offset, or <c>null</c>.</summary>
		IXmlElementContext TargetElement { get; }

		/// <summary>Gets where in the XML text the offset stands.</summary>
		XmlContextType Type { get; }
	}
}
