using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Provides schema services (elements, attributes, documentation) for XML documents.</summary>
	public interface IXmlSchemaResolver
	{
		/// <summary>Gets the namespace that unprefixed names resolve to.</summary>
		string DefaultNamespace { get; }

		/// <summary>Gets the prefix-to-namespace mappings; the empty-string key holds the default namespace.</summary>
		IDictionary<string, string> DefaultNamespacePrefixMappings { get; }

		/// <summary>Gets the schema set the resolver works on.</summary>
		XmlSchemaSet SchemaSet { get; }

		/// <summary>Gets the child schema element of <paramref name="parentElement"/> with the specified name.</summary>
		XmlSchemaElement GetChildSchemaElement(XmlSchemaElement parentElement, XmlQualifiedName name);

		/// <summary>Gets the child schema elements of <paramref name="parentElement"/>.</summary>
		IEnumerable<XmlSchemaElement> GetChildSchemaElements(XmlSchemaElement parentElement);

		/// <summary>Gets the documentation of the annotated schema item.</summary>
		string GetDocumentation(XmlSchemaAnnotated source);

		/// <summary>Gets the global schema element with the specified name.</summary>
		XmlSchemaElement GetGlobalSchemaElement(XmlQualifiedName name);

		/// <summary>Gets all global schema elements.</summary>
		IEnumerable<XmlSchemaElement> GetGlobalSchemaElements();

		/// <summary>Gets the schema attributes of <paramref name="parentElement"/>.</summary>
		IEnumerable<XmlSchemaAttribute> GetSchemaAttributes(XmlSchemaElement parentElement);

		/// <summary>Resolves an attribute reference to the attribute it refers to.</summary>
		XmlSchemaAttribute ResolveSchemaAttribute(XmlSchemaAttribute attribute);
	}
}
