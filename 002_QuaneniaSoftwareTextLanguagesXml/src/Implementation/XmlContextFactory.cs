/*
 * Builds an XML editing context for one offset in a text snapshot, such as the start-tag name,
 * attribute name, attribute value or end-tag name being typed. It first classifies the token at
 * the offset with a token reader. It then builds the chain of enclosing elements from the XML
 * parse tree and from a backward token scan, and merges the two. Finally it wraps the results in
 * element and attribute contexts and resolves their schema elements and attributes through the
 * language's schema resolver. One reader is shared and moved by every step, so the order of calls
 * in CreateContext decides where each backward scan begins.
 */
#define CODE_ANALYSIS

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Schema;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Languages.Xml;
using QuaneniaSoftware.Text.Languages.Xml.Ast;
using QuaneniaSoftware.Text.Languages.Xml.Ast.Implementation;

/// <summary>
/// A factory that creates XML context instances.
/// </summary>
public class XmlContextFactory
{

	/// <summary>
	/// Creates an XML context.
	/// </summary>
	/// <param name="snapshotOffset">The offset of the source snapshot.</param>
	/// <returns>The new <see cref="IXmlContext"/> instance.</returns>
	[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
	public IXmlContext CreateContext(TextSnapshotOffset snapshotOffset)
	{
		// Returns null unless the snapshot's document is an ICodeDocument, because the parse data
		// used later comes from codeDocument.ParseData.
		if (!(snapshotOffset.Snapshot.Document is ICodeDocument codeDocument))
			return null;
		// Every later step moves this same reader, so each one starts wherever the previous step
		// left it.
		var reader = snapshotOffset.Snapshot.GetReader(snapshotOffset.Offset);
		if (reader == null)
			return null;

		// The resolver is optional. When there is no language or no service, it stays null, schema
		// resolution is skipped and no default prefix mappings are passed on.
		IXmlSchemaResolver schemaResolver = null;
		{
			var language = reader.Language;
			if (language != null)
				schemaResolver = language.GetService<IXmlSchemaResolver>();
		}

		// Build the context
		XmlContextState xmlContext = new(snapshotOffset, schemaResolver);

		// Sets xmlContext.Type and InitializationSnapshotRange, and may move the reader backward.
		// It returns an attribute only when the offset is on an attribute name or value.
		var targetAttribute = XmlContextFactory.CreateStartTagAttributeToken(reader, xmlContext);

		XmlElementInfo targetElement = null;
		// Relies on the start-tag context types from StartTagName to StartTagOther being
		// contiguous in the enum.
		if ((xmlContext.Type >= XmlContextType.StartTagName) && (xmlContext.Type <= XmlContextType.StartTagOther))
		{
			// When the reader rests on an open angle bracket (see the StartTagName case in
			// CreateStartTagAttributeToken), no name has been typed yet, so no target element is
			// built.
			if ((reader.Token == null) || (reader.Token.Id != (int)XmlTokenId.OpenAngleBracket))
			{
				// Moves forward to the tag end or to the next attribute value's opening delimiter,
				// so the backward walk in GetStartTagNameToken also collects the attributes that
				// follow the offset.
				if ((reader.Token != null) && (reader.Token.Id != (int)XmlTokenId.StartTagEnd))
					reader.GoToNextTokenWithId(new int[] { (int)XmlTokenId.StartTagEnd, (int)XmlTokenId.StartTagAttributeValueStartDelimiter });
				targetElement = XmlContextFactory.GetStartTagNameToken(reader);
			}
		}

		// A missing or non-XML parse data becomes null, which leaves the hierarchy to the token
		// scan alone.
		var xmlParseData = codeDocument.ParseData as IXmlParseData;
		// When a target element was built, the reader now sits at that tag's start, so the
		// backward scan covers only tags before it.
		IList<XmlElementInfo> elementHierarchy = XmlContextFactory.GetElementHierarchy(reader, xmlParseData);

		XmlContextFactory.FixUnclosedElements(reader, xmlParseData, elementHierarchy, targetElement);
		XmlContextFactory.InitializeContext(xmlContext, elementHierarchy, targetElement, targetAttribute, schemaResolver != null ? schemaResolver.DefaultNamespacePrefixMappings : null);

		return xmlContext;
	}

	/// <summary>
	/// Descends recursively from the AST root toward the child that contains the offset. It appends
	/// one result per qualifying Element node to the shared list, from outermost to innermost.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private static void BuildElement(List<XmlElementInfo> results, IAstNode node, TextSnapshotOffset contextSnapshotOffset)
	{
		// The 100-result cap stops the descent on very deep nesting.
		if ((node == null) || (results.Count > 100))
			return;

		// Build element from nearest element node
		switch (node.Id)
		{
			case (int)XmlNodeId.XmlDocument:
			case (int)XmlNodeId.Element:
			case (int)XmlNodeId.ElementContent:
				// Only Element nodes yield a result; document and content nodes are only passed
				// through.
				var foundBetterResult = node.Id == (int)XmlNodeId.Element;
				if ((foundBetterResult) && (node.HasChildren) && (node.StartOffset < contextSnapshotOffset.Offset) && (node is Element astElement) && (astElement.Name != null) && (astElement.StartOffset.HasValue))
				{
					XmlElementInfo result = new();
					result.SetAstNode(node);
					// The range covers just the name, starting one character after the element
					// start. For example, an element at offset 10 named "item" gives 11–15.
					result.SetElementTextRange(new TextSnapshotRange(contextSnapshotOffset.Snapshot, astElement.StartOffset.Value + 1, astElement.StartOffset.Value + 1 + astElement.Name.Length));
					// The stored name is trimmed, while the range above uses the untrimmed
					// Name.Length.
					result.SetName(astElement.Name.Trim());

					// Attributes
					if (astElement.HasAttributes)
					{
						foreach (var astAttribute in astElement.Attributes)
						{
							if ((astAttribute != null) && (astAttribute.StartOffset.HasValue) && (astAttribute.EndOffset.HasValue) && (astAttribute.Name != null))
							{
								var attributeName = astAttribute.Name.Trim();

								XmlAttributeInfo attributeResult = new();
								// The attribute range runs from the attribute start for the length
								// of its trimmed name.
								attributeResult.SetTextRange(new TextSnapshotRange(contextSnapshotOffset.Snapshot, astAttribute.StartOffset.Value, astAttribute.StartOffset.Value + attributeName.Length));
								result.GetAttributes().Add(attributeResult);

								// Track namespace declarations
								if (attributeName.StartsWith(StringResources.GetString(350), StringComparison.Ordinal))
								{
									var namespaceUri = (astAttribute.TextValue ?? string.Empty).Trim();
									XmlContextFactory.AddNamespace(result, attributeName, namespaceUri);
								}
							}
						}
					}

					// End Tag
					if ((astElement.EndTag != null) && (astElement.EndTag.StartOffset != null) && (astElement.EndTag.EndOffset != null))
						result.SetEndElementTextRange(new TextSnapshotRange(contextSnapshotOffset.Snapshot, astElement.EndTag.StartOffset.Value, astElement.EndTag.EndOffset.Value));

					results.Add(result);
				}

				// FindChildNode picks the child at the offset, so recursion follows only the path
				// to the offset.
				var childNode = node.FindChildNode(contextSnapshotOffset.Offset);
				if (childNode != null)
				{
					// Below a matched Element, only its ElementContent child is followed. Any
					// other child id falls outside the switch and ends the descent.
					if ((!foundBetterResult) || (childNode.Id == (int)XmlNodeId.ElementContent))
						XmlContextFactory.BuildElement(results, childNode, contextSnapshotOffset);
				}
				break;
		}
	}

	/// <summary>
	/// A name that does not start with resource string 334 sets the default namespace under the
	/// empty-string key. Otherwise the text after the first six characters becomes the prefix, and
	/// a repeated prefix overwrites the earlier URI.
	/// </summary>
	private static void AddNamespace(XmlElementInfo element, string attributeName, string namespaceUri)
	{
		if (!attributeName.StartsWith(StringResources.GetString(334), StringComparison.Ordinal))
		{
			// Default namespace
			element.GetNamespaceDeclarations()[string.Empty] = namespaceUri;
		}
		else
		{
			var namespacePrefix = attributeName.Substring(6);
			element.GetNamespaceDeclarations()[namespacePrefix] = namespaceUri;
		}
	}

	/// <summary>
	/// Classifies the token at the reader. When the token is null, or a case breaks early, Type and
	/// the range are left unset here. Several cases move the reader backward, which later steps
	/// depend on.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private static XmlAttributeInfo CreateStartTagAttributeToken(ITextSnapshotReader context, XmlContextState xmlContext)
	{
		XmlAttributeInfo targetAttribute = null;
		if (context.Token != null)
		{
			switch (context.Token.Id)
			{
				// Content-level tokens mean default content, unless the offset sits at the very
				// start of the token directly after an opening bracket or end-tag start.
				case -1:
				case (int)XmlTokenId.Text:
				case (int)XmlTokenId.Whitespace:
				case (int)XmlTokenId.Entity:
				case (int)XmlTokenId.CharacterReference:
				case (int)XmlTokenId.EndTagStart:
				case (int)XmlTokenId.OpenAngleBracket:
				case (int)XmlTokenId.StartTagStart:
				case (int)XmlTokenId.CommentStart:
				case (int)XmlTokenId.CDataStart:
				case (int)XmlTokenId.ProcessingInstructionStart:
				case (int)XmlTokenId.DocumentTypeStart:
				case (int)XmlTokenId.XmlDeclarationStart:
					{
						xmlContext.Type = XmlContextType.Default;

						// Inside an entity, the range spans the whole entity token and the type
						// stays Default.
						if ((context.Token.Id == (int)XmlTokenId.Entity) && (!context.IsAtTokenStart))
						{
							xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, context.Token.TextRange);
							break;
						}

						if (context.IsAtTokenStart)
						{
							var previousToken = context.PeekTokenReverse();
							if (previousToken != null)
							{
								if (previousToken.Id == (int)XmlTokenId.OpenAngleBracket)
								{
									// <StartTagName>
									xmlContext.Type = XmlContextType.StartTagName;
									// The range runs from the bracket's end to the offset, so it
									// is empty when the offset is directly after the bracket.
									xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, new TextRange(previousToken.EndOffset, (int)xmlContext.SnapshotOffset));
									// This leaves the reader on the open angle bracket, which
									// makes CreateContext skip building a target element.
									context.ReadTokenReverse();
									break;
								}
								else if (previousToken.Id == (int)XmlTokenId.EndTagStart)
								{
									// <EndTagName>
									xmlContext.Type = XmlContextType.EndTagName;
									xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, new TextRange(previousToken.EndOffset, (int)xmlContext.SnapshotOffset));
									context.ReadTokenReverse();
									break;
								}
							}
						}

						// The fallback is an empty range at the offset.
						xmlContext.InitializationSnapshotRange = new TextSnapshotRange(xmlContext.SnapshotOffset);
					}
					break;

				case (int)XmlTokenId.EndTagName:
					{
						xmlContext.Type = XmlContextType.EndTagName;
						xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, context.Token.TextRange);
					}
					break;

				// Only an offset at the start of the end-tag end, directly after the name, counts
				// as the end-tag name; otherwise nothing is set.
				case (int)XmlTokenId.EndTagEnd:
					{
						if (!context.IsAtTokenStart)
							break;

						context.ReadTokenReverse();
						if ((context.Token != null) && (context.Token.Id == (int)XmlTokenId.EndTagName))
						{
							xmlContext.Type = XmlContextType.EndTagName;
							xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, context.Token.TextRange);
						}
					}
					break;

				case (int)XmlTokenId.StartTagName:
					{
						// <StartTagName>
						xmlContext.Type = XmlContextType.StartTagName;
						xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, context.Token.TextRange);
						break;
					}

				case (int)XmlTokenId.StartTagAttributeName:
					{
						// <StartTagAttributeName>
						xmlContext.Type = XmlContextType.StartTagAttributeName;
						xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, context.Token.TextRange);
						// The target attribute covers the attribute-name token.
						XmlAttributeInfo result0 = new();
						result0.SetTextRange(new TextSnapshotRange(context.Snapshot, context.Token.TextRange));
						targetAttribute = result0;
						break;
					}

				case (int)XmlTokenId.StartTagAttributeEquals:
					{
						// Likewise, an offset at the start of the equals sign is directly after
						// the attribute name.
						if (!context.IsAtTokenStart)
							break;

						context.ReadTokenReverse();
						if ((context.Token != null) && (context.Token.Id == (int)XmlTokenId.StartTagAttributeName))
						{
							// <StartTagAttributeName>
							xmlContext.Type = XmlContextType.StartTagAttributeName;
							xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, context.Token.TextRange);
							XmlAttributeInfo result1 = new();
							result1.SetTextRange(new TextSnapshotRange(context.Snapshot, context.Token.TextRange));
							targetAttribute = result1;
						}
						break;
					}

				case (int)XmlTokenId.StartTagAttributeValue:
				case (int)XmlTokenId.StartTagAttributeValueEndDelimiter:
					{
						if (context.Token.Id == (int)XmlTokenId.StartTagAttributeValueEndDelimiter)
						{
							// On the closing delimiter, the range starts empty at the delimiter,
							// then the reader steps back onto a value if there is one.
							xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, context.Token.StartOffset);

							// Previous token may be the value
							if (context.PeekTokenReverse().Id == (int)XmlTokenId.StartTagAttributeValue)
								context.GoToPreviousToken();
						}

						if (context.Token.Id == (int)XmlTokenId.StartTagAttributeValue)
						{
							context.GoToCurrentTokenStart();
							// The range is clipped to the current line's end, so a value spanning
							// lines is limited to this line.
							xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, context.Token.StartOffset, Math.Min(context.Token.EndOffset, context.SnapshotLine.EndOffset));
						}

						// Walks back two tokens, then over one optional whitespace token, and
						// takes an attribute name found there as the target attribute. If none is
						// found, the type below becomes StartTagOther.
						if ((context.GoToPreviousToken()) && (context.GoToPreviousToken()))
						{
							if (context.Token.Id == (int)XmlTokenId.StartTagWhitespace)
								context.GoToPreviousToken();

							if (context.Token.Id == (int)XmlTokenId.StartTagAttributeName)
							{
								XmlAttributeInfo result2 = new();
								result2.SetTextRange(new TextSnapshotRange(context.Snapshot, context.Token.TextRange));
								targetAttribute = result2;
							}
						}

						// <StartTagAttributeValue> : <StartTagOther>
						xmlContext.Type = (targetAttribute != null) ? XmlContextType.StartTagAttributeValue : XmlContextType.StartTagOther;
						break;
					}

				case (int)XmlTokenId.StartTagWhitespace:
				case (int)XmlTokenId.StartTagEnd:
					{
						// flag records whether the offset may begin a new attribute name.
						var flag = true;

						if (context.Token.Id == (int)XmlTokenId.StartTagWhitespace)
						{
							// Whitespace whose start is the offset and that does not follow an
							// attribute name is not an attribute-name position.
							if (context.IsAtTokenStart && (context.PeekTokenReverse().Id != (int)XmlTokenId.StartTagAttributeName))
								flag = false;
						}
						else if (context.Token.Id == (int)XmlTokenId.StartTagEnd)
						{
							// The tag end counts as an attribute-name position only after
							// whitespace or an attribute name.
							var previousTokenId = context.PeekTokenReverse().Id;
							if ((previousTokenId != (int)XmlTokenId.StartTagWhitespace) && (previousTokenId != (int)XmlTokenId.StartTagAttributeName))
								flag = false;
						}

						// The previous token decides the case. Directly after the tag start, or
						// exactly at the end of the tag name, means the tag name; otherwise flag
						// chooses attribute name or other.
						context.GoToPreviousToken();
						if (context.Token.Id == (int)XmlTokenId.StartTagStart)
						{
							// <StartTagName>
							xmlContext.Type = XmlContextType.StartTagName;
							xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, context.Token.EndOffset, xmlContext.SnapshotOffset.Offset);
						}
						else if ((context.Token.Id == (int)XmlTokenId.StartTagName) && (xmlContext.SnapshotOffset.Offset == context.Token.EndOffset))
						{
							xmlContext.Type = XmlContextType.StartTagName;
							xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, context.Token.TextRange);
						}
						else if (flag)
						{
							// <StartTagAttributeName>
							xmlContext.Type = XmlContextType.StartTagAttributeName;
							if (context.Token.Id == (int)XmlTokenId.StartTagAttributeName)
							{
								xmlContext.InitializationSnapshotRange = new TextSnapshotRange(context.Snapshot, context.Token.TextRange);
								XmlAttributeInfo result3 = new();
								result3.SetTextRange(new TextSnapshotRange(context.Snapshot, context.Token.TextRange));
								targetAttribute = result3;
							}
							else
								xmlContext.InitializationSnapshotRange = new TextSnapshotRange(xmlContext.SnapshotOffset);
						}
						else
						{
							xmlContext.Type = XmlContextType.StartTagOther;
							xmlContext.InitializationSnapshotRange = new TextSnapshotRange(xmlContext.SnapshotOffset);
						}
					}
					break;

				default:
					{
						// Unlisted tokens are classified by lexical state, and only two cases set
						// anything.
						var lexicalStateId = context.Token.LexicalStateId;
						if (lexicalStateId == (int)XmlLexicalStateId.Default)
						{
							// In the default state, only the snapshot end yields Default; other
							// positions leave the context unset.
							if (context.IsAtSnapshotEnd)
							{
								xmlContext.Type = XmlContextType.Default;
								xmlContext.InitializationSnapshotRange = new TextSnapshotRange(xmlContext.SnapshotOffset);
							}
						}
						else if ((lexicalStateId >= (int)XmlLexicalStateId.StartTag) && (lexicalStateId <= (int)XmlLexicalStateId.StartTagAttributeSingleQuoteValue))
						{
							// <StartTagName> or <StartTagAttributeName>
							context.GoToPreviousToken();
							if (context.Token.Id == (int)XmlTokenId.StartTagStart)
								xmlContext.Type = XmlContextType.StartTagName;
							else
								xmlContext.Type = XmlContextType.StartTagAttributeName;
							xmlContext.InitializationSnapshotRange = new TextSnapshotRange(xmlContext.SnapshotOffset);
						}
					}
					break;
			}
		}
		return targetAttribute;
	}

	/// <summary>
	/// Walks back to the start of the tag. It collects each attribute-name token on the way, last
	/// first, with any namespace declarations, and stops at the tag name or tag start. When a name
	/// is found, the reader is left on the tag start.
	/// </summary>
	private static XmlElementInfo GetStartTagNameToken(ITextSnapshotReader context)
	{
		var tokenIds = new int[] { (int)XmlTokenId.StartTagAttributeName, (int)XmlTokenId.StartTagName, (int)XmlTokenId.StartTagStart };
		var element = new XmlElementInfo();

		while (true)
		{
			if ((context.GoToPreviousTokenWithId(tokenIds)) && (context.Token.Id == (int)XmlTokenId.StartTagAttributeName))
			{
				var attributeName = context.TokenText.Trim();

				XmlAttributeInfo attributeResult = new();
				attributeResult.SetTextRange(new TextSnapshotRange(context.Snapshot, context.Token.TextRange));
				element.GetAttributes().Add(attributeResult);

				// Track namespace declarations
				if (attributeName.StartsWith(StringResources.GetString(350), StringComparison.Ordinal))
				{
					// Looks ahead for the declaration's value, then reads backward in finally
					// until the reader is back at the saved offset, so the backward walk resumes
					// from this attribute.
					var lastOffset = context.Offset;
					string namespaceUri = null;
					try
					{
						// Stopping at the next attribute name or the tag end keeps a declaration
						// without a value from taking another attribute's value.
						context.GoToNextTokenWithId(new int[] { (int)XmlTokenId.StartTagAttributeName, (int)XmlTokenId.StartTagAttributeValue, (int)XmlTokenId.StartTagEnd });
						if (context.Token.Id == (int)XmlTokenId.StartTagAttributeValue)
							namespaceUri = context.TokenText.Trim();
					}
					finally
					{
						while (context.Offset > lastOffset)
							context.ReadTokenReverse();
					}

					if (namespaceUri != null)
						XmlContextFactory.AddNamespace(element, attributeName, namespaceUri);
				}
				continue;
			}

			if (context.Token.Id == (int)XmlTokenId.StartTagName)
			{
				element.SetElementTextRange(new TextSnapshotRange(context.Snapshot, context.Token.TextRange));
				context.GoToPreviousTokenWithId((int)XmlTokenId.StartTagStart);
			}
			else
				element.SetElementTextRange(new TextSnapshotRange(context.Snapshot, context.Token.EndOffset));

			return element;
		}
	}

	/// <summary>
	/// Combines AST results, which are outermost first, with elements found by scanning tokens
	/// backward. The scan is capped at 2 tokens when an AST exists and 100 otherwise.
	/// </summary>
	private static IList<XmlElementInfo> GetElementHierarchy(ITextSnapshotReader context, IXmlParseData xmlParseData)
	{
		List<XmlElementInfo> results = new();

		var maximumNumberOfPreviousTokensToCheck = (xmlParseData?.Ast != null) ? 2 : 100;
		// Parse data may belong to an older snapshot, so offsets are translated to the parse
		// snapshot.
		var contextSnapshotOffset = (xmlParseData != null ? xmlParseData.Snapshot : null) ?? context.Snapshot;

		// Build from the parse tree if available
		if (xmlParseData != null)
			XmlContextFactory.BuildElement(results, xmlParseData.Ast, new TextSnapshotOffset(context.Snapshot, context.Offset).TranslateTo(contextSnapshotOffset, default(TextOffsetTrackingMode)));

		// Track the tokens
		List<XmlElementInfo> elements = new();
		Stack<string> endTags = new();

		// Only end-tag names and start-tag ends are visited. For example, scanning back over
		// "<a><b></b>" pushes b, then matches and pops it at b's start tag, then inserts a as an
		// open ancestor.
		while ((maximumNumberOfPreviousTokensToCheck-- > 0) && context.GoToPreviousTokenWithId(new int[] { (int)XmlTokenId.EndTagName, (int)XmlTokenId.StartTagEnd }))
		{
			var token = context.Token;
			if (token == null)
				continue;

			var tokenId = context.Token.Id;

			if (tokenId == (int)XmlTokenId.StartTagEnd)
			{
				// A two-character tag end marks an empty element, which never encloses the offset,
				// so the scan skips to its start.
				if (token.Length == 2)
				{
					// Skip past an empty element
					context.GoToPreviousTokenWithId((int)XmlTokenId.StartTagStart);
					continue;
				}

				var element = XmlContextFactory.GetStartTagNameToken(context);

				// If we have a previous expected end tag name, check if we expect to see it here
				if (endTags.Count > 0)
				{
					if (endTags.Peek() == element.GetElementTextRange().Text.Trim())
					{
						// The end tag matches what we expect to see before this
						endTags.Pop();
						continue;
					}
				}

				// A start tag whose name does not match a pending end tag is dropped. Inserting at
				// index 0 keeps the outermost element first.
				if (endTags.Count == 0)
					elements.Insert(0, element);
			}
			else if (tokenId == (int)XmlTokenId.EndTagName)
			{
				endTags.Push(context.TokenText.Trim());
			}
		}

		// Remove elements for end tags that were left unmatched
		if (endTags.Count > 0)
		{
			// Each leftover end tag removes one element from the inner end of the list, limited by
			// the list size.
			var count = Math.Min(elements.Count, endTags.Count);
			if (count > 0)
				elements.RemoveRange(elements.Count - count, count);
		}

		if (elements.Count > 0)
		{
			// Update the refreshed start nodes with info we have from the tree
			var firstToken = elements[0].GetElementTextRange().TranslateTo(contextSnapshotOffset, TextRangeTrackingModes.Default);

			var startIndex = 0;
			while (startIndex < results.Count)
			{
				if (results[startIndex].GetElementTextRange().StartOffset >= firstToken.StartOffset)
					break;

				startIndex++;
			}

			if (startIndex < results.Count)
			{
				// Copies each AST node and end-tag range onto the scanned elements by position,
				// then replaces those AST results. For example, results [R, A, B] and scanned [B']
				// starting with B give startIndex 2, so B' takes B's node and the list becomes [R,
				// A, B'].
				for (var n = startIndex; n < results.Count; n++)
				{
					if (n - startIndex >= elements.Count)
						break;

					elements[n - startIndex].SetAstNode(results[n].GetAstNode());
					elements[n - startIndex].SetEndElementTextRange(results[n].GetEndElementTextRange());
				}

				results.RemoveRange(startIndex, results.Count - startIndex);
			}

			results.AddRange(elements);
		}

		return results;
	}

	/// <summary>
	/// Wraps the hierarchy, target element and target attribute in context objects. The target
	/// element is placed after the hierarchy, so schema lookup treats it as a child of the
	/// innermost ancestor.
	/// </summary>
	private static void InitializeContext(XmlContextState xmlContext, IList<XmlElementInfo> elementHierarchy, XmlElementInfo targetElement, XmlAttributeInfo targetAttribute, IDictionary<string, string> defaultNamespacePrefixMappingsCopy)
	{
		if (xmlContext == null)
			return;

		// Add the default namespace prefix mappings first
		Dictionary<string, string> defaultNamespacePrefixMappings = new();
		// Copies the resolver's mappings into a new dictionary. That dictionary is passed to every
		// context built below and finally reversed into NamespaceDeclarations.
		if (defaultNamespacePrefixMappingsCopy != null)
		{
			foreach (var item in defaultNamespacePrefixMappingsCopy)
				defaultNamespacePrefixMappings[item.Key] = item.Value;
		}

		// Because && binds tighter than ||, this runs when the hierarchy is non-empty or a target
		// element exists, so allElements is never empty below.
		if ((elementHierarchy != null) && (elementHierarchy.Count > 0) || (targetElement != null))
		{
			List<ElementContext> allElements = new();
			if (elementHierarchy != null)
			{
				List<IXmlElementContext> elementHierarchyCopy = new();

				foreach (var item in elementHierarchy)
				{
					ElementContext copy = new(item, defaultNamespacePrefixMappings);
					elementHierarchyCopy.Add(copy);
					allElements.Add(copy);
				}

				xmlContext.ElementHierarchy = new ReadOnlyCollection<IXmlElementContext>(elementHierarchyCopy);
			}

			if (targetElement != null)
			{
				ElementContext targetElementCopy = new(targetElement, defaultNamespacePrefixMappings);

				xmlContext.TargetElement = targetElementCopy;

				allElements.Add(targetElementCopy);
			}

			List<AttributeContext> allAttributes = new();
			foreach (var item in allElements)
			{
				// Track all tag start attributes to later resolve schema attributes
				if (item.Attributes.Count > 0)
				{
					foreach (AttributeContext item2 in item.Attributes.Values)
						allAttributes.Add(item2);
				}
			}

			if (targetAttribute != null)
			{
				AttributeContext targetAttributeCopy = new(targetAttribute, xmlContext.TargetElement, defaultNamespacePrefixMappings);

				xmlContext.TargetAttribute = targetAttributeCopy;

				allAttributes.Add(targetAttributeCopy);
			}

			if (xmlContext.SchemaResolver != null)
			{
				// Resolve schema elements
				var elementIndex = 0;

				// The first element is looked up globally and each following one as a child of the
				// last resolved element. An unresolved element keeps the previous parent for the
				// next lookup, and a failed first lookup resolves nothing.
				allElements[elementIndex].SchemaElement = xmlContext.SchemaResolver.GetGlobalSchemaElement(allElements[elementIndex].QualifiedName);
				var lastSchemaElement = allElements[elementIndex].SchemaElement;
				while ((lastSchemaElement != null) && (++elementIndex < allElements.Count))
				{
					allElements[elementIndex].SchemaElement = xmlContext.SchemaResolver.GetChildSchemaElement(lastSchemaElement, allElements[elementIndex].QualifiedName);
					if (allElements[elementIndex].SchemaElement != null)
						lastSchemaElement = allElements[elementIndex].SchemaElement;
				}

				// Resolve schema attributes
				foreach (var item in allAttributes)
				{
					// Attributes are resolved after all elements, because each lookup needs its
					// owning element's SchemaElement.
					XmlContextFactory.ResolveSchemaAttribute(xmlContext.SchemaResolver, item);
				}
			}
		}

		XmlContextFactory.UpdateReverseDefaultNamespacePrefixMappings(xmlContext, defaultNamespacePrefixMappings);
	}

	/// <summary>
	/// Runs only when the outermost listed element has an AST node and the target element has none.
	/// It then looks for the AST element at the target's name.
	/// </summary>
	private static void FixUnclosedElements(ITextSnapshotReader reader, IXmlParseData xmlParseData, IList<XmlElementInfo> elementHierarchy, XmlElementInfo targetElement)
	{
		if ((elementHierarchy != null) && (elementHierarchy.Count > 0))
		{
			var root = elementHierarchy[elementHierarchy.Count - 1].GetAstNode();
			if ((root != null) && (targetElement != null) && (targetElement.GetAstNode() == null))
			{
				// A deleted range is skipped rather than translated.
				if (!targetElement.GetElementTextRange().IsDeleted)
				{
					var contextSnapshotOffset = (xmlParseData != null ? xmlParseData.Snapshot : null) ?? reader.Snapshot;

					var elementTextRange = targetElement.GetElementTextRange().TranslateTo(contextSnapshotOffset, TextRangeTrackingModes.Default);
					if (root.FindDescendantNode(elementTextRange.StartOffset) is Element astElement)
					{
						// The match is accepted only when the AST element starts one character
						// before the name, the same offset relation that BuildElement uses.
						if ((astElement.StartOffset == (elementTextRange.StartOffset - 1)))
						{
							// If we can find an actual matching element, the node is not in an error state, so assign it
							targetElement.SetAstNode(astElement);
							if ((targetElement.GetEndElementTextRange() == null) && (astElement.EndTag != null) && (astElement.EndTag.StartOffset != null) && (astElement.EndTag.EndOffset != null))
								targetElement.SetEndElementTextRange(new TextSnapshotRange(contextSnapshotOffset, astElement.EndTag.StartOffset.Value, astElement.EndTag.EndOffset.Value));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets SchemaAttribute from the owning element's complex type; the first matching attribute
	/// use wins. Any missing piece, or a non-complex type, leaves it unset.
	/// </summary>
	private static void ResolveSchemaAttribute(IXmlSchemaResolver xmlSchemaResolver, AttributeContext xmlAttribute)
	{
		if (xmlSchemaResolver == null)
			return;
		if (xmlAttribute.Element == null)
			return;
		if (xmlAttribute.Element.SchemaElement == null)
			return;
		if (!(xmlAttribute.Element.SchemaElement.ElementSchemaType is XmlSchemaComplexType complexType))
			return;
		if (complexType.AttributeUses == null)
			return;

		foreach (var item in complexType.AttributeUses.Values)
		{
			if (!(item is XmlSchemaAttribute schemaAttribute))
				continue;

			// The resolver's result replaces the attribute use before its name is compared.
			schemaAttribute = xmlSchemaResolver.ResolveSchemaAttribute(schemaAttribute);

			// Compares qualified names when the attribute's namespace differs from its element's
			// or the schema attribute is declared at schema level; otherwise it compares the local
			// name.
			var attributeName = (xmlAttribute.Element.Namespace != xmlAttribute.Namespace) || (schemaAttribute.Parent is XmlSchema) ? xmlAttribute.QualifiedName.ToString() : xmlAttribute.Name;
			if (schemaAttribute.QualifiedName.ToString() == attributeName)
			{
				xmlAttribute.SchemaAttribute = schemaAttribute;
				break;
			}
		}
	}

	/// <summary>
	/// Inverts the prefix-to-URI map into URI-to-prefix. When several prefixes share a URI, the one
	/// enumerated last wins, and only the default mappings are included.
	/// </summary>
	private static void UpdateReverseDefaultNamespacePrefixMappings(XmlContextState result, IDictionary<string, string> mappings)
	{
		Dictionary<string, string> reverseMappings = new();

		foreach (var key in mappings.Keys)
		{
			var uri = mappings[key];
			reverseMappings[uri] = key;
		}

		result.NamespaceDeclarations = reverseMappings;
	}
}
