using System.Xml;
using System.Xml.Schema;

namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Describes one attribute of an <see cref="IXmlContext"/>.</summary>
	public interface IXmlAttributeContext
	{
		/// <summary>Gets the element whose start tag holds the attribute.</summary>
		IXmlElementContext Element { get; }

		/// <summary>Gets the name as written, with its prefix.</summary>
		string Name { get; }

		/// <summary>Gets the namespace URI of the attribute.</summary>
		string Namespace { get; }

		/// <summary>Gets the namespace prefix, or an empty string.</summary>
		string NamespacePrefix { get; }

		/// <summary>Gets the local name and namespace.</summary>
		XmlQualifiedName QualifiedName { get; }

		/// <summary>Gets the schema attribute that applies, or <c>null</c>.</summary>
		XmlSchemaAttribute SchemaAttribute { get; }

		/// <summary>Gets the range of the name.</summary>
		TextSnapshotRange NameSnapshotRange { get; }
	}
}
