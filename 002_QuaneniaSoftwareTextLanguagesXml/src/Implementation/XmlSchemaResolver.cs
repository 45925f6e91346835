#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation {
	/// <summary>
	/// Represents an XML schema resolver that uses XML Schema (XSD) for schema services.
	/// </summary>
	public class XmlSchemaResolver : IXmlSchemaResolver {

		/// <summary>
		/// Maps prefixes to namespaces; the empty-string key holds the default namespace read and
		/// written by DefaultNamespace.
		/// </summary>
		private IDictionary<string, string> defaultNamespacePrefixMappings;
		private XmlSchemaSet schemaSet;
		/// <summary>
		/// Keyed by the head element's qualified name; null means the groups must be rebuilt from
		/// the current schema set.
		/// </summary>
		private Dictionary<XmlQualifiedName, SubstitutionGroup> schemaSubstitutionGroups;

		/// <summary>
		/// Initializes a new instance of the XmlSchemaResolver class.
		/// </summary>
		public XmlSchemaResolver() {
			this.defaultNamespacePrefixMappings = new Dictionary<string, string>();
			// Starts with the XSD namespace as the default, so unprefixed names resolve to the
			// schema language itself until DefaultNamespace is changed.
			this.defaultNamespacePrefixMappings[string.Empty] = XmlSchema.Namespace;
		}

		/// <summary>
		/// Loads the substitution groups from the schema set, if necessary.
		/// </summary>
		private void EnsureSubstitutionGroups() {
			if (schemaSet == null)
				return;

			// The set is left uncompiled by AddSchema, so the first access after any add compiles
			// it here and then rebuilds the groups, which may be out of date.
			if (!schemaSet.IsCompiled) {
				// Needed to set the schema TargetNamespace properties
				schemaSet.Compile();

				// Clear the list of loaded substitution groups
				schemaSubstitutionGroups = null;
			}

			// Groups are built once per compiled set; SchemaSet's setter and a recompile both null
			// this field to force a rebuild.
			if (schemaSubstitutionGroups == null) {
				schemaSubstitutionGroups = new Dictionary<XmlQualifiedName, SubstitutionGroup>();

				if (schemaSet.GlobalElements != null) {
					foreach(XmlSchemaElement schemaElement in schemaSet.GlobalElements.Values) {
						if ((schemaElement.SubstitutionGroup != null) && (!schemaElement.SubstitutionGroup.IsEmpty)) {

							SubstitutionGroup substitutionGroup;
							// Several members can share one head, so an existing group is reused
							// instead of replaced.
							if (!schemaSubstitutionGroups.TryGetValue(schemaElement.SubstitutionGroup, out substitutionGroup)) {
								substitutionGroup = new SubstitutionGroup(schemaElement.SubstitutionGroup); ;
								schemaSubstitutionGroups[schemaElement.SubstitutionGroup] = substitutionGroup;
							}

							// Abstract members are left out of the group because they can never
							// appear in a document.
							XmlSchemaElement resolvedSchemaElement = ResolveSchemaElementRef(schemaElement);
							if (!resolvedSchemaElement.IsAbstract)
								substitutionGroup.Add(resolvedSchemaElement);

						}
					}
				}

			}
		}

		/// <summary>
		/// Adds schema element nodes from the base particle.
		/// </summary>
		/// <param name="particle">The base particle.</param>
		/// <param name="elements">The set of resulting element nodes.</param>
		/// <param name="elementNamespace">The target namespace for element nodes.</param>
		private void AddSchemaElements(XmlSchemaParticle particle, HashSet<XmlSchemaElement> elements, string elementNamespace) {

			XmlSchemaElement schemaElement = particle as XmlSchemaElement;
			if (schemaElement != null) {

				// Resolve ref, if applicable
				schemaElement = ResolveSchemaElementRef(schemaElement);

				if (!schemaElement.IsAbstract)
					elements.Add(schemaElement);

				// Add elements that substitute this element
				if (schemaSubstitutionGroups != null && schemaSubstitutionGroups.TryGetValue(schemaElement.QualifiedName, out SubstitutionGroup alternativeElements)) {
					foreach(XmlSchemaElement alternativeElement in alternativeElements)
						elements.Add(alternativeElement);
				}

			} else {

				XmlSchemaGroupBase schemaGroupBase = particle as XmlSchemaGroupBase;
				if (schemaGroupBase != null) {
					foreach(XmlSchemaObject particle2 in schemaGroupBase.Items) {
						// Group items may be non-particle objects, which are skipped; nested
						// sequences, choices and alls recurse.
						if (particle2 is XmlSchemaParticle)
							AddSchemaElements((XmlSchemaParticle)particle2, elements, elementNamespace);
					}
				} else {

					XmlSchemaAny schemaAny = particle as XmlSchemaAny;
					if (schemaAny != null) {
						// The wildcard's namespace constraint is evaluated relative to the parent
						// element's namespace, which gives meaning to values such as
						// ##targetNamespace and ##other.
						var namespaceFilter = new WordFilter(schemaAny.Namespace, elementNamespace); // pass element namespace to process wildcard
						var globalElements = GetGlobalSchemaElements(namespaceFilter);
						elements.UnionWith(globalElements);
					}

				}
			}

		}

		/// <summary>
		/// Returns a single, global element by qualified name.
		/// </summary>
		/// <param name="elementQName">The element qualified name.</param>
		/// <param name="namespaceFilter">The namespace filter to apply.</param>
		private XmlSchemaElement internalGetGlobalSchemaElement(XmlQualifiedName elementQName, WordFilter namespaceFilter) {

			// Verify the parameters

			if (elementQName == null)
				throw new ArgumentNullException();

			// Iterate the candidate elements
			IEnumerable<XmlSchemaElement> globalElements = GetGlobalSchemaElements(namespaceFilter);
			if (globalElements != null) {
				foreach(XmlSchemaElement element in globalElements) {
					// XmlQualifiedName equality compares both local name and namespace.
					if (element.QualifiedName == elementQName)
						return element;
				}
			}

			return null;

		}

		/// <summary>
		/// Gets a set of global elements in the schema.
		/// </summary>
		/// <param name="namespaceFilter">The namespace filter to apply.</param>
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		private HashSet<XmlSchemaElement> GetGlobalSchemaElements(WordFilter namespaceFilter) {

			var result = new HashSet<XmlSchemaElement>();
			// Reading SchemaSet compiles the set and builds substitution groups as a side effect.
			var set = this.SchemaSet;
			if (set != null) {
				if (set.GlobalElements != null) {
					foreach(XmlSchemaElement element in set.GlobalElements.Values) {
						// Abstract globals are excluded so callers only receive elements that can
						// actually appear.
						if (element.IsAbstract)
							continue;
						// A null filter accepts every namespace.
						if (namespaceFilter != null && !namespaceFilter.Matches(element.QualifiedName.Namespace))
							continue;
						result.Add(element);
					}
				}
			}

			return result;

		}

		/// <summary>
		/// Resolves the <c>ref</c> attribute if the schema element is referenced.
		/// </summary>
		/// <param name="schemaElement">The schema element to resolve.</param>
		/// <returns>The resolved schema element or the given schema element if it could not be resolved.</returns>
		private XmlSchemaElement ResolveSchemaElementRef(XmlSchemaElement schemaElement) {

			// No reference or a reference was already resolved
			if (schemaElement == null || schemaElement.RefName == null)
				return schemaElement;

			// Get the global schema element for the ref
			XmlSchemaSet set = this.SchemaSet;
			XmlSchemaElement resolvedElement = (set != null && set.GlobalElements != null) ? set.GlobalElements[schemaElement.RefName] as XmlSchemaElement : null;

			// When the ref cannot be found, the unresolved reference element is returned so
			// callers always get a non-null element for non-null input.
			return resolvedElement != null ? resolvedElement : schemaElement;
		}

		#region IXmlSchemaResolver Implementation

		/// <summary>
		/// Adds an <see cref="XmlSchema"/>.
		/// </summary>
		/// <param name="schema">The <see cref="XmlSchema"/> to add.</param>
		public void AddSchema(XmlSchema schema) {

			if (schema == null)
				throw new ArgumentNullException();

			// Verify the set is initialized
			if (schemaSet == null)
				schemaSet = new XmlSchemaSet();

			// Add the schema
			schemaSet.Add(schema);

		}

		/// <summary>
		/// Adds an <see cref="XmlSchema"/> from a file path.
		/// </summary>
		/// <param name="path">A string specifying a path to a data file.</param>
		public void AddSchemaFromFile(string path) {

			if (path == null)
				throw new ArgumentNullException();

			// XmlSchema.Read with a null validation handler throws on schema errors rather than
			// reporting them.
			using(var stream = File.OpenRead(path))
				AddSchema(XmlSchema.Read(stream, null));
		}

		/// <summary>
		/// Adds an <see cref="XmlSchema"/> from a stream.
		/// </summary>
		/// <param name="stream">A stream specifying a data file.</param>
		public void AddSchemaFromStream(Stream stream) {

			if (stream == null)
				throw new ArgumentNullException();

			AddSchema(XmlSchema.Read(stream, null));
		}

		/// <summary>
		/// Adds an <see cref="XmlSchema"/> from a string.
		/// </summary>
		/// <param name="schemaData">A string specifying schema data.</param>
		public void AddSchemaFromString(string schemaData) {

			if (schemaData == null)
				throw new ArgumentNullException();

			using(var memoryStream = new MemoryStream()) {

				// The writer is not disposed, because disposing it would also close the memory
				// stream before it is read.
				StreamWriter streamWriter = new StreamWriter(memoryStream);
				streamWriter.Write(schemaData);
				streamWriter.Flush();

				// Rewinds after writing so the reader starts at the beginning of the schema text.
				memoryStream.Position = 0;

				AddSchema(XmlSchema.Read(memoryStream, null));

			}

		}

		/// <summary>
		/// Gets or sets the default namespace to use in the absence of an explicit namespace.
		/// </summary>
		/// <value>The default namespace to use in the absence of an explicit namespace.</value>
		public string DefaultNamespace {
			get {
				if (this.defaultNamespacePrefixMappings.TryGetValue(string.Empty, out string defaultNamespace))
					return defaultNamespace;
				return null;
			}
			set {

				// Null or empty removes the mapping, after which the getter returns null.
				if (string.IsNullOrEmpty(value))
					this.defaultNamespacePrefixMappings.Remove(string.Empty);
				else
					this.defaultNamespacePrefixMappings[string.Empty] = value;

			}
		}

		/// <summary>
		/// Gets a mapping of prefixes to namespaces considered as "default" for evaluations.
		/// </summary>
		public IDictionary<string, string> DefaultNamespacePrefixMappings {
			get {
				return this.defaultNamespacePrefixMappings;
			}
		}

		/// <summary>
		/// Returns a single, child element by qualified name.
		/// </summary>
		/// <param name="parentElement">The parent element.</param>
		/// <param name="name">The child element qualified name.</param>
		public XmlSchemaElement GetChildSchemaElement(XmlSchemaElement parentElement, XmlQualifiedName name) {

			// Verify the parameters

			if (parentElement == null)
				throw new ArgumentNullException();
			if (name == null)
				throw new ArgumentNullException();

			// Iterate the candidate elements
			IEnumerable<XmlSchemaElement> childElements = GetChildSchemaElements(parentElement);
			if (childElements != null) {
				foreach(XmlSchemaElement element in childElements) {
					if (element.QualifiedName == name)
						return element;
				}
			}

			return null;

		}

		/// <summary>
		/// Returns a sequence of child elements that can occur within the specified element.
		/// </summary>
		/// <param name="parentElement">The parent element.</param>
		/// <returns>A sequence of <see cref="XmlSchemaElement"/> objects.</returns>
		public IEnumerable<XmlSchemaElement> GetChildSchemaElements(XmlSchemaElement parentElement) {

			// Verify the parameters
			if (parentElement == null)
				throw new ArgumentNullException();

			// Collect child elements that can only occur in an element's complex type
			HashSet<XmlSchemaElement> elements = new HashSet<XmlSchemaElement>();
			// Simple-typed elements and complex types with no particle give an empty set, not
			// null.
			XmlSchemaComplexType complexType = parentElement.ElementSchemaType as XmlSchemaComplexType;
			if (complexType != null && complexType.ContentTypeParticle != null)
				AddSchemaElements(complexType.ContentTypeParticle, elements, parentElement.QualifiedName.Namespace);

			return elements;

		}

		/// <summary>
		/// Gets the documentation to display for an annotated schema source.
		/// </summary>
		/// <param name="source">The source.</param>
		public virtual string GetDocumentation(XmlSchemaAnnotated source) {

			if (source == null)
				throw new ArgumentNullException();

			StringBuilder sb = new StringBuilder();
			if (source.Annotation != null) {
				foreach(XmlSchemaObject item in source.Annotation.Items) {
					XmlSchemaDocumentation docs = item as XmlSchemaDocumentation;
					if (docs != null) {
						XmlNode[] nodes = docs.Markup;
						for (int index = 0; index < nodes.Length; index++) {
							XmlNode node = nodes[index];
							if (node != null) {
								// Each documentation node is trimmed and ends with a newline, so
								// the result ends with a trailing newline when it is not empty.
								if (!string.IsNullOrEmpty(node.InnerText))
									sb.Append(node.InnerText.Trim() + Environment.NewLine);
							}
						}
					}
				}
			}
			return sb.ToString();

		}

		/// <summary>
		/// Returns a single, global element by qualified name and namespace.
		/// </summary>
		/// <param name="name">The element qualified name.</param>
		public XmlSchemaElement GetGlobalSchemaElement(XmlQualifiedName name) {
			return internalGetGlobalSchemaElement(name, null);
		}

		/// <summary>
		/// Gets a sequence of global elements in the schema.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public IEnumerable<XmlSchemaElement> GetGlobalSchemaElements() {
			return GetGlobalSchemaElements(null);
		}

		/// <summary>
		/// Returns a sequence of attributes that can be used within the specified element.
		/// </summary>
		/// <param name="parentElement">The owner element.</param>
		/// <returns>A sequence of <see cref="XmlSchemaAttribute"/> objects.</returns>
		public IEnumerable<XmlSchemaAttribute> GetSchemaAttributes(XmlSchemaElement parentElement) {

			// Verify the parameters
			if (parentElement == null)
				throw new ArgumentNullException();

			// Collect attributes
			List<XmlSchemaAttribute> attrs = new List<XmlSchemaAttribute>();
			if (parentElement.ElementSchemaType is XmlSchemaComplexType complexSchemaType) {
				// AttributeUses is filled only after compilation; the attribute is resolved here
				// in case it is a ref.
				foreach(object resolvedAttr in complexSchemaType.AttributeUses.Values) {
					if (resolvedAttr is XmlSchemaAttribute resolvedAttr2) {
						attrs.Add(ResolveSchemaAttribute(resolvedAttr2));
					}
				}
			}

			return attrs;

		}

		/// <summary>
		/// Gets the content type of the specified schema element.
		/// </summary>
		/// <param name="element">The schema element.</param>
		public static XmlSchemaContentType GetSchemaElementContentType(XmlSchemaElement element) {

			// Verify the parameters
			if (element == null)
				throw new ArgumentNullException();

			// Verify the element type
			XmlSchemaType schemaElementType = element.ElementSchemaType;
			// An element with no resolved type is treated as mixed, so both text and child
			// elements are offered.
			if ((schemaElementType == null) || (schemaElementType.IsMixed))
				return XmlSchemaContentType.Mixed;
			else {
				XmlSchemaComplexType complexSchemaElementType = schemaElementType as XmlSchemaComplexType;
				if (complexSchemaElementType != null)
					return complexSchemaElementType.ContentType;
			}

			// Simple types fall through to text-only.
			return XmlSchemaContentType.TextOnly;
		}

		/// <summary>
		/// Gets an enumeration of <see cref="XmlSchemaFacet"/> objects used to constrain an schema element's content.
		/// </summary>
		/// <param name="element">The schema element.</param>
		public static IEnumerable<XmlSchemaFacet> GetSchemaElementContentFacets(XmlSchemaElement element) {

			// Verify the parameters
			if (element == null)
				throw new ArgumentNullException();

			// Verify the element type
			List <XmlSchemaFacet> facets = new List<XmlSchemaFacet>();
			XmlSchemaSimpleType simpleSchemaElementType = element.ElementSchemaType as XmlSchemaSimpleType;
			if (simpleSchemaElementType != null) {
				// Only facets declared directly on this type's restriction are returned; facets
				// inherited from base types, and list or union types, give no facets.
				XmlSchemaSimpleTypeRestriction restriction = simpleSchemaElementType.Content as XmlSchemaSimpleTypeRestriction;
				if (restriction != null) {
					foreach(XmlSchemaFacet facet in restriction.Facets)
						facets.Add(facet);
				}
			}

			return facets;
		}

		/// <summary>
		/// Loads the specified schema.
		/// </summary>
		/// <param name="schema">The <see cref="XmlSchema"/> to add.</param>
		public void LoadSchema(XmlSchema schema) {
			// Clears the set first so the given schema replaces all earlier ones instead of
			// joining them.
			this.SchemaSet = null;
			this.AddSchema(schema);
		}

		/// <summary>
		/// Loads a schema from a file path.
		/// </summary>
		/// <param name="path">A string specifying a path to a data file.</param>
		public void LoadSchemaFromFile(string path) {
			this.SchemaSet = null;
			this.AddSchemaFromFile(path);
		}

		/// <summary>
		/// Loads a schema from a stream.
		/// </summary>
		/// <param name="stream">A stream specifying a data file.</param>
		public void LoadSchemaFromStream(Stream stream) {
			this.SchemaSet = null;
			this.AddSchemaFromStream(stream);
		}

		/// <summary>
		/// Loads a schema from a string.
		/// </summary>
		/// <param name="schemaData">A string specifying schema data.</param>
		public void LoadSchemaFromString(string schemaData) {
			this.SchemaSet = null;
			this.AddSchemaFromString(schemaData);
		}

		/// <summary>
		/// Resolves the attribute reference in the specified attribute.
		/// </summary>
		/// <param name="attribute">The schema attribute that could exist as a &lt;ref&gt;.</param>
		/// <returns>The <see cref="XmlSchemaAttribute"/> reference or the given <see cref="XmlSchemaAttribute"/> if resolution fails.</returns>
		public XmlSchemaAttribute ResolveSchemaAttribute(XmlSchemaAttribute attribute) {
			// Reading SchemaSet here compiles the set, so GlobalAttributes is populated before the
			// lookup.
			if ((attribute != null) && (attribute.RefName != null) && (this.SchemaSet != null) && (this.SchemaSet.GlobalAttributes != null)) {
				var resolvedAttribute = this.SchemaSet.GlobalAttributes[attribute.RefName] as XmlSchemaAttribute;
				if (resolvedAttribute != null)
					return resolvedAttribute;
			}
			return attribute;
		}

		/// <summary>
		/// Gets or sets the <see cref="XmlSchemaSet"/> to use.
		/// </summary>
		/// <value>The <see cref="XmlSchemaSet"/> to use.</value>
		public XmlSchemaSet SchemaSet {
			get {
				EnsureSubstitutionGroups();
				return this.schemaSet;
			}
			set {
				// Assigning a set, including null, discards cached substitution groups so they are
				// rebuilt from the new set.
				this.schemaSet = value;
				this.schemaSubstitutionGroups = null;
			}
		}

		#endregion

	}

}
