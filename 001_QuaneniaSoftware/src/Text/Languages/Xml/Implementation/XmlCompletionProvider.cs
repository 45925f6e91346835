using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Xml;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	/// <summary>
	/// Represents a XML completion provider.
	/// </summary>
	public class XmlCompletionProvider : CompletionProviderBase
	{
		/// <summary>
		/// Returns a value indicating whether there is an open element, attempting to add it as the first completion item if so.
		/// </summary>
		/// <param name="completionItems"></param>
		/// <param name="context"></param>
		/// <param name="qualifiedNameRoot"></param>
		/// <param name="isStartTag"></param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CompletionItem.#ctor(System.String,QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.IImageSourceProvider,QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.IContentProvider,System.String,System.String,System.Object)")]
		private static bool AddClosingElementsItem(Dictionary<string, ICompletionItem> completionItems, IXmlContext context, string qualifiedNameRoot, bool isStartTag)
		{
			var result = false;
			if ((context.ElementHierarchy != null) && (context.SchemaResolver != null))
			{
				// Walks from the innermost element outward and stops at the first one with no end
				// tag, so at most one closing item is ever added.
				for (var i = context.ElementHierarchy.Count - 1; i >= 0; i--)
				{
					var elementContext = context.ElementHierarchy[i];
					if (elementContext != null)
					{
						if (!elementContext.EndTagSnapshotRange.HasValue)
						{
							// The result reports an unclosed element even if the loop ends here,
							// which lets the caller allow '/' as a typed character.
							result = true;
							// In a start-tag context the item text gets a leading slash so it
							// completes as a closing tag; in an end-tag context the slash is
							// already typed.
							var elementName = (isStartTag ? "/" : string.Empty) + elementContext.StartTagNameSnapshotRange.Text;
							var needsClosingBracket = true;
							if (context.InitializationSnapshotRange.HasValue)
							{
								// Looks at the character just past the initialization range; if it
								// is already '>', no second bracket is appended.
								var charAfterTag = context.InitializationSnapshotRange.Value.Snapshot.GetReader(context.InitializationSnapshotRange.Value.EndOffset).BufferReader;
								needsClosingBracket = (charAfterTag == null) || (charAfterTag.Read() != '>');
							}

							// Keyed by its display text, so a later item with the same text
							// replaces this one.
							completionItems[elementName] = new CompletionItem(elementName, new CommonImageSourceProvider(CommonImageKind.Class), null, qualifiedNameRoot + elementName + (needsClosingBracket ? ">" : string.Empty));
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Adds <see cref="ICompletionItem"/>s for an attribute name.
		/// </summary>
		/// <param name="completionItems"></param>
		/// <param name="registry"></param>
		/// <param name="context"></param>
		/// <param name="isStartTag"></param>
		private static void AddCompletionItemsForAttributeNameTargetElement(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry registry, IXmlContext context, bool isStartTag)
		{
			if ((context.SchemaResolver != null) && (context.TargetElement != null) && (context.TargetElement.SchemaElement != null))
			{
				var attributes = context.SchemaResolver.GetSchemaAttributes(context.TargetElement.SchemaElement);
				var elementNamespace = context.TargetElement.SchemaElement.QualifiedName.Namespace;
				foreach (var attribute in attributes)
				{
					// Attributes declared at schema level (parent is the schema itself) take no
					// default namespace, so they always need a prefix lookup; local ones inherit
					// the element's namespace.
					var defaultNamespace = attribute.Parent is XmlSchema ? null : elementNamespace;
					var qualifiedNameRoot = GetQualifiedNameRoot(context, defaultNamespace, attribute.QualifiedName.Namespace);

					// Attributes already on the element are skipped, so each one is offered only
					// once.
					if ((context.TargetElement.Attributes == null) || !context.TargetElement.Attributes.ContainsKey(attribute.QualifiedName))
					{
						// In a start tag, committing inserts name=" before the caret and a closing
						// quote after it, e.g. id="|".
						completionItems[qualifiedNameRoot + attribute.QualifiedName.Name] = new CompletionItem(
							qualifiedNameRoot + attribute.QualifiedName.Name,
							new CommonImageSourceProvider(CommonImageKind.Property),
							new SchemaAttributeContentProvider(registry, context.SchemaResolver, attribute),
							qualifiedNameRoot + attribute.QualifiedName.Name + (isStartTag ? "=\"" : string.Empty),
							isStartTag ? "\"" : string.Empty,
							attribute);
					}
				}
			}
		}

		/// <summary>
		/// Adds <see cref="ICompletionItem"/>s for an attribute value.
		/// </summary>
		/// <param name="completionItems"></param>
		/// <param name="registry"></param>
		/// <param name="context"></param>
		private static void AddCompletionItemsForAttributeValueTargetAttribute(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry registry, IXmlContext context)
		{
			if ((context.SchemaResolver != null) && (context.TargetAttribute != null) && (context.TargetAttribute.SchemaAttribute != null))
			{
				var attributeType = context.TargetAttribute.SchemaAttribute.AttributeSchemaType;
				if (attributeType != null)
				{
					AddCompletionItemsForSchemaSimpleType(completionItems, registry, context, attributeType);
				}
			}
		}

		/// <summary>
		/// Adds <see cref="ICompletionItem"/>s for an <see cref="XmlSchemaSimpleType"/>.
		/// </summary>
		/// <param name="completionItems"></param>
		/// <param name="registry"></param>
		/// <param name="context"></param>
		/// <param name="simpleType"></param>
		private static void AddCompletionItemsForSchemaSimpleType(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry registry, IXmlContext context, XmlSchemaSimpleType simpleType)
		{
			if (simpleType == null)
			{
				return;
			}

			if (simpleType.TypeCode == XmlTypeCode.Boolean)
			{
				// Boolean types get all four lexical forms; facets below may still add more values
				// to the same dictionary.
				foreach (var item in new[] { "false", "true", "0", "1" })
				{
					completionItems[item] = new CompletionItem(item, new CommonImageSourceProvider(CommonImageKind.Keyword));
				}
			}

			var restriction = simpleType.Content as XmlSchemaSimpleTypeRestriction;
			if (restriction != null)
			{
				if (restriction.Facets != null)
				{
					var facets = new List<XmlSchemaFacet>();
					foreach (XmlSchemaFacet facet in restriction.Facets)
					{
						facets.Add(facet);
					}

					AddCompletionItemsForXmlSchemaFacets(completionItems, registry, context, facets);
				}
			}
			else
			{
				// Union
				var union = simpleType.Content as XmlSchemaSimpleTypeUnion;
				// A union recurses into each member type and returns, so the list branch is never
				// tried for it.
				if (union != null)
				{
					if (union.BaseMemberTypes != null)
					{
						foreach (var subType in union.BaseMemberTypes)
						{
							// Recursion ends because each call moves to a member or item type; a
							// type whose content is neither restriction, union nor list adds
							// nothing.
							AddCompletionItemsForSchemaSimpleType(completionItems, registry, context, subType);
						}
					}

					return;
				}

				var list = simpleType.Content as XmlSchemaSimpleTypeList;
				if ((list != null) && (list.BaseItemType != null))
				{
					AddCompletionItemsForSchemaSimpleType(completionItems, registry, context, list.BaseItemType);
				}
			}
		}

		/// <summary>
		/// Adds <see cref="ICompletionItem"/>s for an element tag.
		/// </summary>
		/// <param name="completionItems"></param>
		/// <param name="registry"></param>
		/// <param name="context"></param>
		/// <param name="qualifiedNameRoot"></param>
		private static void AddCompletionItemsForTag(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry registry, IXmlContext context, string qualifiedNameRoot)
		{
			var hasAnyElementHierarchy = (context.ElementHierarchy != null) && (context.ElementHierarchy.Count > 0);

			// The comment item is offered in every tag context, even with no schema resolver.
			AddCompletionItemsForComment(completionItems, registry, context, qualifiedNameRoot);

			if (hasAnyElementHierarchy)
			{
				// Get current element hierarchy
				var currentElement = context.ElementHierarchy[context.ElementHierarchy.Count - 1];
				// Elements with no resolved schema element are treated as mixed content, so CDATA
				// is still offered.
				var elementContentType = (currentElement != null) && (currentElement.SchemaElement != null) ? XmlSchemaResolver.GetSchemaElementContentType(currentElement.SchemaElement) : XmlSchemaContentType.Mixed;

				// Add a CDATA item if content type may contain text
				if ((elementContentType == XmlSchemaContentType.TextOnly) || (elementContentType == XmlSchemaContentType.Mixed))
				{
					AddCompletionItemsForXCData(completionItems, registry, context, qualifiedNameRoot);
				}
			}

			IEnumerable<XmlSchemaElement> elements = null;

			if (context.SchemaResolver != null)
			{
				// Backtrack the element hierarchy until we have a resolved element
				if (hasAnyElementHierarchy)
				{
					// Walks outward until an element with a schema element is found, so unknown
					// elements still get their nearest known parent's children.
					for (var i = context.ElementHierarchy.Count - 1; i >= 0; i--)
					{
						var elementContext = context.ElementHierarchy[i];
						if ((elementContext != null) && (elementContext.SchemaElement != null))
						{
							elements = context.SchemaResolver.GetChildSchemaElements(elementContext.SchemaElement);
							break;
						}
					}
				}

				// Falls back to the global elements when no ancestor resolves or the hierarchy is
				// empty.
				if (elements == null)
				{
					elements = context.SchemaResolver.GetGlobalSchemaElements();
				}

				if (elements != null)
				{
					var defaultNamespace = GetDefaultNamespace(context);

					foreach (var element in elements)
					{
						if (element != null)
						{
							// Null means the namespace has no declared prefix here; an empty
							// string means no prefix is needed.
							var localNamespaceDeclared = GetQualifiedNameRoot(context, null, element.QualifiedName.Namespace);
							var schemaObjectQuickInfo = string.Empty;
							// Undeclared, non-empty namespaces other than the default get extra
							// text added to the inserted text.
							if ((localNamespaceDeclared == null) && !string.IsNullOrEmpty(element.QualifiedName.Namespace) && (element.QualifiedName.Namespace != defaultNamespace))
							{
								schemaObjectQuickInfo = " xmlns=\"" + element.QualifiedName.Namespace + "\"";
							}

							// The display and key use only the prefix and name; qualifiedNameRoot
							// ("<" in text content) goes only into the inserted text.
							completionItems[localNamespaceDeclared + element.QualifiedName.Name] = new CompletionItem(
								localNamespaceDeclared + element.QualifiedName.Name,
								new CommonImageSourceProvider(CommonImageKind.Class),
								new SchemaElementContentProvider(registry, context.SchemaResolver, element),
								qualifiedNameRoot + localNamespaceDeclared + element.QualifiedName.Name + schemaObjectQuickInfo,
								null,
								element);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds <see cref="ICompletionItem"/>s for a CDATA instruction.
		/// </summary>
		/// <param name="completionItems"></param>
		/// <param name="registry"></param>
		/// <param name="context"></param>
		/// <param name="qualifiedNameRoot"></param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CompletionItem.#ctor(System.String,QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.IImageSourceProvider,QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.IContentProvider,System.String,System.String)")]
		private static void AddCompletionItemsForXCData(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry registry, IXmlContext context, string qualifiedNameRoot)
		{
			// Committing inserts the prefix and "[CDATA[" before the caret and "]]>" after it.
			completionItems["[CDATA["] = new CompletionItem(
				"[CDATA[",
				new CommonImageSourceProvider(CommonImageKind.XmlCData),
				new CDataContentProvider(registry, context.SchemaResolver),
				qualifiedNameRoot + "[CDATA[",
				"]]>");
		}

		/// <summary>
		/// Adds <see cref="ICompletionItem"/>s for a comment.
		/// </summary>
		/// <param name="completionItems"></param>
		/// <param name="registry"></param>
		/// <param name="context"></param>
		/// <param name="qualifiedNameRoot"></param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CompletionItem.#ctor(System.String,QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.IImageSourceProvider,QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.IContentProvider,System.String,System.String)")]
		private static void AddCompletionItemsForComment(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry registry, IXmlContext context, string qualifiedNameRoot)
		{
			// Spaces are inserted on both sides, e.g. "<!-- | -->" with the caret between them.
			completionItems["!--"] = new CompletionItem(
				"!--",
				new CommonImageSourceProvider(CommonImageKind.XmlComment),
				new CommentContentProvider(registry, context.SchemaResolver),
				qualifiedNameRoot + "!-- ",
				" -->");
		}

		/// <summary>
		/// Adds <see cref="ICompletionItem"/>s for an <see cref="XmlSchemaEnumerationFacet"/>.
		/// </summary>
		/// <param name="completionItems"></param>
		/// <param name="registry"></param>
		/// <param name="context"></param>
		/// <param name="facets"></param>
		private static void AddCompletionItemsForXmlSchemaFacets(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry registry, IXmlContext context, IEnumerable<XmlSchemaFacet> facets)
		{
			foreach (var facet in facets)
			{
				var enumerationFacet = facet as XmlSchemaEnumerationFacet;
				if (enumerationFacet != null)
				{
					// Duplicate enumeration values collapse into one item because the value is the
					// key.
					completionItems[enumerationFacet.Value] = new CompletionItem(
						enumerationFacet.Value,
						new CommonImageSourceProvider(CommonImageKind.Keyword),
						new FacetContentProvider(registry, context.SchemaResolver, enumerationFacet),
						enumerationFacet.Value,
						null,
						enumerationFacet);
				}
			}
		}

		/// <summary>
		/// Returns the preferential default namespace to use when it is not explicitly declared.
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		private static string GetDefaultNamespace(IXmlContext context)
		{
			// Only use the hierarchy one if non-empty, using schema default namespace if it exists, otherwise empty
			if ((context.ElementHierarchy != null) && (context.ElementHierarchy.Count > 0) && !String.IsNullOrEmpty(context.ElementHierarchy[context.ElementHierarchy.Count - 1].Namespace))
			{
				// The innermost element's namespace wins when it is non-empty; otherwise the
				// schema resolver's default is used, or null without a resolver.
				return context.ElementHierarchy[context.ElementHierarchy.Count - 1].Namespace;
			}

			return ((context.SchemaResolver != null) ? context.SchemaResolver.DefaultNamespace : null);
		}

		/// <summary>
		/// Returns the qualified name root for the specified namespace.  String.Empty is valid non-null value indicating a prefix is not required.  Null indicates it is not already declared.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="defaultNamespace"></param>
		/// <param name="ns"></param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
		private static string GetQualifiedNameRoot(IXmlContext context, string defaultNamespace, string ns)
		{
			// A namespace equal to the default needs no prefix; this returns null, the same value
			// as "undeclared", and callers treat both as no prefix.
			if (string.Compare(defaultNamespace, ns, StringComparison.Ordinal) == 0)
			{
				return null;
			}

			if (context.NamespaceDeclarations != null)
			{
				// ns is used as a dictionary key, so a null namespace here throws if the
				// dictionary is a standard Dictionary.
				if (context.NamespaceDeclarations.TryGetValue(ns, out var qualifiedName))
				{
					// A declaration mapped to the empty string is a default namespace declaration,
					// so an empty root is returned.
					if (qualifiedName == string.Empty)
					{
						return string.Empty;
					}

					if (!string.IsNullOrEmpty(qualifiedName))
					{
						return qualifiedName + ":";
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Creates a <see cref="IXmlContext"/> for the specified <see cref="IEditorView"/>.
		/// </summary>
		/// <param name="view"></param>
		protected virtual IXmlContext CreateContext(IEditorView view)
		{
			if (view == null)
			{
				throw new ArgumentNullException(nameof(view));
			}

			return new XmlContextFactory().CreateContext(view.Selection.EndSnapshotOffset);
		}

		/// <summary>
		/// Requests a new session for the specified editor view.
		/// </summary>
		/// <param name="view">The <see cref="IEditorView"/> for which to request the session.</param>
		/// <param name="canCommitWithoutPopup">Indicates whether this session can commit without a popup window when there is only one match and the view requests completion.</param>
		/// <returns>
		/// <c>true</c> if a session was started; otherwise, <c>false</c>.
		/// </returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public override bool RequestSession(IEditorView view, bool canCommitWithoutPopup)
		{
			if (view == null)
			{
				return false;
			}

			var context = CreateContext(view);

			if (context == null)
			{
				return false;
			}

			// Create a session
			var completionSession = new XmlCompletionSession();
			completionSession.CanCommitWithoutPopup = canCommitWithoutPopup;
			completionSession.Context = context;
			// Substring matching lets typed text match anywhere in an item, e.g. "ame" matches
			// "name".
			completionSession.MatchOptions = CompletionMatchOptions.LiteralSubstring;
			// These characters occur in comment, CDATA, prefixed and dotted names, so typing them
			// keeps the session open.
			completionSession.AllowedCharacters.Add('!');
			completionSession.AllowedCharacters.Add('[');
			completionSession.AllowedCharacters.Add('-');
			completionSession.AllowedCharacters.Add(':');
			completionSession.AllowedCharacters.Add('.');

			// Make a list of completion items sorted on the text
			var completionItems = new Dictionary<string, ICompletionItem>();
			var registry = view.HighlightingStyleRegistry;
			switch (context.Type)
			{
				case XmlContextType.Default:
				case XmlContextType.StartTagName:
					// The Value and Tag cases share code; only Value checks for content facets
					// first.
					if (context.Type == XmlContextType.Default)
					{
						if ((context.ElementHierarchy != null) && (context.ElementHierarchy.Count > 0) && (context.SchemaResolver != null))
						{
							var elementContext = context.ElementHierarchy[context.ElementHierarchy.Count - 1];
							if (elementContext.SchemaElement != null)
							{
								var facets = XmlSchemaResolver.GetSchemaElementContentFacets(elementContext.SchemaElement);
								if ((facets != null) && facets.Any())
								{
									// If we have facets, add them as completion items and skip the creation of the XML tags
									AddCompletionItemsForXmlSchemaFacets(completionItems, registry, context, facets);
									// Exits the switch, so an element whose content has facets
									// offers only its values, with no tags, comments or closing
									// item.
									break;
								}
							}
						}
					}

					string qualifiedNameRoot = string.Empty;
					if (context.Type == XmlContextType.Default)
					{
						// In text content the '<' has not been typed yet, so it is part of the
						// inserted text and is allowed as a typed character.
						qualifiedNameRoot = "<";
						completionSession.AllowedCharacters.Add('<');
					}

					if (AddClosingElementsItem(completionItems, context, qualifiedNameRoot, true))
					{
						completionSession.AllowedCharacters.Add('/');
					}

					AddCompletionItemsForTag(completionItems, registry, context, qualifiedNameRoot);
					break;
				case XmlContextType.EndTagName:
					// Add a closing tag if one exists in the hierarchy
					AddClosingElementsItem(completionItems, context, string.Empty, false);
					break;
				case XmlContextType.StartTagAttributeName:
					var canHaveAttributeCompletion = true;
					var reader = view.GetReader();
					if (reader.Token != null)
					{
						switch (reader.Token.Id)
						{
							// These token ids turn off the start-tag form of attribute items, so
							// no =" and closing quote are inserted.
							case 12010:
							case 12013:
								canHaveAttributeCompletion = false;
								break;
						}
					}

					AddCompletionItemsForAttributeNameTargetElement(completionItems, registry, context, canHaveAttributeCompletion);
					break;
				case XmlContextType.StartTagAttributeValue:
					AddCompletionItemsForAttributeValueTargetAttribute(completionItems, registry, context);
					break;
			}

			// Add all items at once to keep notification events to a minimum
			using (completionSession.Items.CreateBatch())
			{
				// Null values are filtered here, although every path above stores non-null items.
				completionSession.Items.AddRange(completionItems.Values.Where(i => i != null));
			}

			// If there are no completion items, just return back
			// This is a very good experience since the session cannot commit anyway and the editor won't sit at a blank popup, waiting for pruning
			if (this.OnSessionOpening(completionSession))
			{
				if (completionSession.Items.Count > 0)
				{
					// Ensure the caret is visible
					view.Scroller.ScrollToCaret();

					// With an initialization range the session replaces the text already typed in
					// it; otherwise it opens at the caret.
					if (context.InitializationSnapshotRange != null)
					{
						completionSession.Open(view, context.InitializationSnapshotRange.Value.TextRange);
						// In an end tag, a single matching item is committed at once, so typing
						// "</" closes the open element with no popup.
						if ((context.Type == XmlContextType.EndTagName) && (completionSession.Items.Count == 1))
						{
							completionSession.Commit();
						}
					}
					else
					{
						completionSession.Open(view);
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Called when a session is opening.
		/// </summary>
		/// <param name="session">The <see cref="ICompletionSession"/> instance.</param>
		/// <returns>
		/// <see langword="true"/> to indicate the session should open; otherwise, <see langword="false"/>.
		/// </returns>
		protected virtual bool OnSessionOpening(ICompletionSession session)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}

			// Items come out of the dictionary in no set order, so they are sorted here; overrides
			// that skip the base call lose the sort.
			session.SortItems();

			return true;
		}
	}
}
