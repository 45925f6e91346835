using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Describes one element of an <see cref="IXmlContext"/>.</summary>
	public interface IXmlElementContext
	{
		/// <summary>Gets the attributes of the start tag, keyed by qualified name.</summary>
		IDictionary<XmlQualifiedName, IXmlAttributeContext> Attributes { get; }

		/// <summary>Gets the range of the end tag, or <c>null</c> when the element is not closed.</summary>
		TextSnapshotRange? EndTagSnapshotRange { get; }

		/// <summary>Gets the name as written, with its prefix.</summary>
		string Name { get; }

		/// <summary>Gets the namespace URI of the element.</summary>
		string Namespace { get; }

		/// <summary>Gets the namespace prefix, or an empty string.</summary>
		string NamespacePrefix { get; }

		/// <summary>Gets the local name and namespace.</summary>
		XmlQualifiedName QualifiedName { get; }

		/// <summary>Gets the schema element that applies, or <c>null</c>.</summary>
		XmlSchemaElement SchemaElement { get; }

		/// <summary>Gets the range of the name in the start tag.</summary>
		TextSnapshotRange StartTagNameSnapshotRange { get; }
	}
}
