namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Languages.Xml.Ast.Implementation;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt;
	using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Represents a provider for navigable symbols in an XML language.
	/// </summary>
	public class XmlNavigableSymbolProvider : INavigableSymbolProvider
	{
		// AST node ids
		private const int CompilationUnitNodeId = 15000;
		/// <summary>
		/// These ids must match the ids the XML AST assigns. XmlOutliningSource repeats the element
		/// id, so both copies have to change together.
		/// </summary>
		private const int ElementNodeId = 15004;

		/// <summary>
		/// Lists the element found at the parent symbol at level 0, then its attributes at level 1.
		/// Nothing is added when the node at that offset is not an element.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void AppendElementWithParent(IList<INavigableSymbol> symbolList, ITextSnapshot snapshot, IAstNode astNode, INavigableSymbol parentSymbol)
		{
			// If an AST node and a parent symbol were provided
			if ((astNode != null) && (parentSymbol != null))
			{
				// Locate the node at the parent symbol
				TextSnapshotOffset? navigationSnapshotOffset = parentSymbol.NavigationSnapshotOffset;
				// Element symbols navigate to one past their start offset, which makes the search
				// land inside the element. The range start is the fallback when no navigation
				// offset was set.
				astNode = astNode.FindDescendantNode(navigationSnapshotOffset.HasValue ? navigationSnapshotOffset.Value.Offset : parentSymbol.SnapshotRange.StartOffset);

				// Check whether the node is an element
				if ((astNode != null) && (astNode.Id == ElementNodeId))
				{
					Element element = astNode as Element;
					if (element != null)
					{
						// Create a symbol for the element
						INavigableSymbol navigableSymbol = this.CreateElementSymbol(element, snapshot, 0);
						if (navigableSymbol != null)
							symbolList.Add(navigableSymbol);

						// Create symbols for the attributes
						if (element.HasAttributes)
						{
							foreach (ElementAttribute attribute in element.Attributes)
							{
								if (attribute != null)
								{
									navigableSymbol = this.CreateAttributeSymbol(attribute, snapshot, 1);
									if (navigableSymbol != null)
										symbolList.Add(navigableSymbol);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the child elements of a compilation unit or element at level currentLineageIndex,
		/// then descends while currentLineageIndex is below targetLineageIndex. With a lineage it
		/// descends only into the child equal to lineage[currentLineageIndex]. Without one it
		/// descends into every child.
		/// </summary>
		private void AppendElement(IList<INavigableSymbol> symbolList, ITextSnapshot snapshot, IAstNode astNode, IList<Element> lineage, int currentLineageIndex, int targetLineageIndex)
		{
			// If an AST node was provided
			if (astNode != null)
			{
				IEnumerable<IAstNode> elementList = null;

				// Check the node type
				switch (astNode.Id)
				{
					case CompilationUnitNodeId:
						var compilationUnit = astNode as Text.Languages.Xml.Ast.Implementation.CompilationUnit;
						if ((compilationUnit != null) && (compilationUnit.HasNodes))
							elementList = compilationUnit.Nodes;
						break;

					case ElementNodeId:
						Element element = astNode as Element;
						if ((element != null) && (element.Content != null) && (element.Content.HasNodes))
							elementList = element.Content.Nodes;
						break;
				}

				if (elementList != null)
				{
					// Loop through all nodes in the content
					foreach (IAstNode node in elementList)
					{
						// Check whether the node is an element
						if ((node != null) && (node.Id == ElementNodeId))
						{
							Element element = node as Element;
							if (element != null)
							{
								// Create a symbol for the element
								INavigableSymbol navigableSymbol = this.CreateElementSymbol(element, snapshot, currentLineageIndex);
								if (navigableSymbol != null)
									symbolList.Add(navigableSymbol);

								// If we should continue processing lower in the hierarchy
								if (currentLineageIndex < targetLineageIndex)
								{
									// If this is the top of the hierarchy OR the element is part of the target lineage
									if ((lineage == null) || (lineage[currentLineageIndex] == element))
										this.AppendElement(symbolList, snapshot, element, lineage, currentLineageIndex + 1, targetLineageIndex);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the element chain from the root down to the element at the offset, then lists the
		/// sibling elements at each depth and expands only the chain. Example: with the caret in c
		/// inside a/b/c, the lineage is [a, b, c]. The result is a at 0, the children of a at 1,
		/// the children of b at 2 and the children of c at 3. The parse data snapshot is used when
		/// there is one, and the offset is translated to it when both belong to the same document.
		/// </summary>
		private void AppendElementWithParent(IList<INavigableSymbol> symbolList, ITextSnapshot snapshot, TextSnapshotOffset snapshotOffset, IAstNode astNode)
		{
			// If an AST node was provided
			if (astNode != null)
			{
				// Ensure there is a snapshot
				if (snapshot == null)
					snapshot = snapshotOffset.Snapshot;

				// Check whether we need to translate the offset
				if (snapshot.Document == snapshotOffset.Snapshot.Document)
					snapshotOffset = snapshotOffset.TranslateTo(snapshot, TextOffsetTrackingMode.Default);

				// Try to find the target position
				astNode = astNode.FindDescendantNode(snapshotOffset.Offset) ?? astNode;

				// Locate the current node and its parents to build a lineage
				List<Element> lineage = null;
				// Walks from the innermost node up to the root.
				for (; astNode != null; astNode = astNode.Parent)
				{
					switch (astNode.Id)
					{
						// Reaching the compilation unit with no lineage means the offset lies
						// outside every element.
						case CompilationUnitNodeId:
							// If lineage hasn't begun, append the top-level elements and get out
							if (lineage == null)
							{
								// A null lineage with target 1 lists the top-level elements at
								// level 0 and the direct child elements of each at level 1.
								this.AppendElement(symbolList, snapshot, astNode, null, 0, 1);
								return;
							}
							break;

						case ElementNodeId:
							Element element = astNode as Element;
							if (element != null)
							{
								if (lineage == null)
									lineage = new List<Element>();
								// Inserting at the front keeps the outermost element at index 0,
								// which is the index AppendElement compares at each depth.
								lineage.Insert(0, element);
							}
							break;
					}
				}

				// If there was an element lineage, process it
				if (lineage != null)
				{
					// Create a symbol for the top-level item in the lineage
					Element element = lineage[0];
					INavigableSymbol navigableSymbol = this.CreateElementSymbol(element, snapshot, 0);
					if (navigableSymbol != null)
						symbolList.Add(navigableSymbol);
					// Starts at index 1 because lineage[0] was added just above. Using
					// lineage.Count as the target also lists the children of the innermost
					// element.
					this.AppendElement(symbolList, snapshot, element, lineage, 1, lineage.Count);
				}
			}
		}

		/// <summary>
		/// Creates and returns an <see cref="INavigableSymbol"/> instance for the specified AST attribute node.
		/// </summary>
		/// <param name="astNode">The AST node to create the <see cref="INavigableSymbol"/> for.</param>
		/// <param name="snapshot">The <see cref="ITextSnapshot"/> containing the AST node.</param>
		/// <param name="hierarchyLevel">The zero-based hierarchy level.</param>
		/// <returns>An <see cref="INavigableSymbol"/> instance for the specified AST node.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "ast")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(System.String)")]
		protected virtual INavigableSymbol CreateAttributeSymbol(ElementAttribute astNode, ITextSnapshot snapshot, int hierarchyLevel)
		{
			if (astNode == null)
				throw new ArgumentNullException(nameof(astNode));

			// A null name becomes an empty string, so the tip text is still built.
			string elementName = (astNode.Name ?? string.Empty).Trim();

			// Create the symbol
			NavigableSymbol navigableSymbol = new NavigableSymbol();
			// Negative levels are clamped to 0.
			navigableSymbol.HierarchyLevel = Math.Max(0, hierarchyLevel);
			// The range is set only when both offsets are known. Otherwise the symbol has no
			// range.
			if ((astNode.StartOffset != null) && (astNode.EndOffset != null))
				navigableSymbol.SnapshotRange = new TextSnapshotRange(snapshot, astNode.StartOffset.Value, astNode.EndOffset.Value);
			// The name is escaped because it is placed inside HTML markup.
			navigableSymbol.ContentProvider = new HtmlContentProvider(
				$@"<b>Attribute:</b> {HtmlContentProvider.Escape(elementName)}");
			// Attributes navigate to their start offset, while elements navigate one character
			// past theirs.
			if (astNode.StartOffset != null)
				navigableSymbol.NavigationSnapshotOffset = new TextSnapshotOffset(snapshot, astNode.StartOffset.Value);
			return navigableSymbol;
		}

		/// <summary>
		/// Creates and returns an <see cref="INavigableSymbol"/> instance for the specified AST element node.
		/// </summary>
		/// <param name="astNode">The AST node to create the <see cref="INavigableSymbol"/> for.</param>
		/// <param name="snapshot">The <see cref="ITextSnapshot"/> containing the AST node.</param>
		/// <param name="hierarchyLevel">The zero-based hierarchy level.</param>
		/// <returns>An <see cref="INavigableSymbol"/> instance for the specified AST node.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "ast")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(System.String)")]
		protected virtual INavigableSymbol CreateElementSymbol(Element astNode, ITextSnapshot snapshot, int hierarchyLevel)
		{
			if (astNode == null)
				throw new ArgumentNullException(nameof(astNode));

			string elementName = (astNode.Name ?? string.Empty).Trim();

			// Create the symbol
			NavigableSymbol navigableSymbol = new NavigableSymbol();
			// Negative levels are clamped to 0.
			navigableSymbol.HierarchyLevel = Math.Max(0, hierarchyLevel);
			if ((astNode.StartOffset != null) && (astNode.EndOffset != null))
				navigableSymbol.SnapshotRange = new TextSnapshotRange(snapshot, astNode.StartOffset.Value, astNode.EndOffset.Value);
			// The name is escaped because it is placed inside HTML markup.
			navigableSymbol.ContentProvider = new HtmlContentProvider(
				$@"<b>Element:</b> {HtmlContentProvider.Escape(elementName)}");
			// One past the start offset puts the navigation point just after the tag's first
			// character. The parent-symbol lookup relies on this point falling inside the element.
			if (astNode.StartOffset != null)
				navigableSymbol.NavigationSnapshotOffset = new TextSnapshotOffset(snapshot, astNode.StartOffset.Value + 1);
			return navigableSymbol;
		}

		/// <summary>
		/// Provides and returns a <see cref="INavigableSymbolSet"/> instance that will be displayed in the language element navigation bar at the desired offset.
		/// </summary>
		/// <param name="context">An <see cref="INavigableRequestContext"/> instance initialized based on the source of the request.</param>
		/// <param name="snapshotOffset">The <see cref="TextSnapshotOffset"/> that determines which symbols to include in the returned <see cref="INavigableSymbolSet"/>.</param>
		/// <param name="parentSymbol">The <see cref="INavigableSymbol"/> that, when specified, limits the <see cref="INavigableSymbol"/> instances returned from the data model to contain only those that are within the scope of the item specified in <paramref name="parentSymbol"/>.</param>
		/// <returns>An <see cref="INavigableSymbolSet"/> instance that will be displayed in the language element navigation bar at the desired offset.</returns>
		public virtual INavigableSymbolSet GetSymbols(INavigableRequestContext context, TextSnapshotOffset snapshotOffset, INavigableSymbol parentSymbol)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			// A deleted offset cannot be resolved against any snapshot.
			if (snapshotOffset.IsDeleted)
				throw new ArgumentOutOfRangeException(nameof(snapshotOffset));

			// Check whether the request originated from the language element navigation bar
			if (context == NavigableRequestContexts.NavigableSymbolSelector)
			{
				// Get the current document
				ICodeDocument document = snapshotOffset.Snapshot.Document as ICodeDocument;

				// Check whether the document parse data is available
				IXmlParseData parseData = document?.ParseData as IXmlParseData;
				// Without an AST no symbols can be built, and the empty set below is returned.
				// When there is no parent symbol, only the lineage at the offset is listed, so
				// that set is marked partial.
				if ((parseData != null) && (parseData.Ast != null))
				{
					// Initialize a symbol list
					var symbolList = new List<INavigableSymbol>();

					// If we need to return all symbols
					if (parentSymbol == null)
					{
						// Add the symbols of the element lineage at the offset
						this.AppendElementWithParent(symbolList, parseData.Snapshot, snapshotOffset, parseData.Ast);
					}
					else
					{
						// Get symbols nested the parent symbol
						this.AppendElementWithParent(symbolList, parseData.Snapshot ?? snapshotOffset.Snapshot, parseData.Ast, parentSymbol);
					}

					// Return the set of symbols
					return new NavigableSymbolSet(symbolList)
					{
						IsPartial = parentSymbol == null,
					};
				}
			}

			// Other request contexts and missing parse data both give an empty set.
			return new NavigableSymbolSet(null);
		}
	}
}
