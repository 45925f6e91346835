using System;
using QuaneniaSoftware.Text.Languages;
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	/// <summary>Provides an implementation of <see cref="QuaneniaSoftware.Text.Analysis.ICodeBlockFinder"/> for XML.</summary>
	public class XmlCodeBlockFinder : QuaneniaSoftware.Text.Analysis.Implementation.LLParseDataCodeBlockFinder
	{
		/// <summary>Returns the <see cref="QuaneniaSoftware.Text.TextSnapshotRange"/> for the specified node.</summary>
		/// <param name="searchSnapshotRange">A <see cref="QuaneniaSoftware.Text.TextSnapshotRange"/> defining the range of text being considered for a match.</param>
		/// <param name="astNode">An <see cref="QuaneniaSoftware.Text.Parsing.IAstNode"/> that is a potential match.</param>
		/// <param name="astNodeSnapshotRange">The <see cref="QuaneniaSoftware.Text.TextSnapshotRange"/> containing the node.</param>
		/// <returns>The <see cref="QuaneniaSoftware.Text.TextSnapshotRange"/> for the specified node.</returns>
		protected override QuaneniaSoftware.Text.TextSnapshotRange GetSnapshotRange(QuaneniaSoftware.Text.TextSnapshotRange searchSnapshotRange, QuaneniaSoftware.Text.Parsing.IAstNode astNode, QuaneniaSoftware.Text.TextSnapshotRange astNodeSnapshotRange)
		{
			// The id test and the cast must both pass. A node with the element id but another
			// runtime type falls through to the base behaviour.
			Ast.Implementation.Element element = astNode as Ast.Implementation.Element;
			if ((astNode != null) &&
				(astNode.Id == (int)Ast.ElementId.Element) &&
				(element != null) &&
				(!searchSnapshotRange.IsDeleted) &&
				(!astNodeSnapshotRange.IsDeleted) &&
				(searchSnapshotRange.Snapshot.Document == astNodeSnapshotRange.Snapshot.Document))
			{
				// The search range may come from a different snapshot of the same document, so it
				// is moved onto the node's snapshot before offsets are compared.
				TextSnapshotRange translatedSnapshotRange = searchSnapshotRange.TranslateTo(astNodeSnapshotRange.Snapshot, TextRangeTrackingModes.Default);

				// Select the element name when the search range lies inside it
				TextRange elementNameRange = TextRange.FromSpan(astNodeSnapshotRange.StartOffset + 1, (element.Name != null ? element.Name.Length : 0));
				// If the search already equals the name range, this step is skipped so the next
				// expansion grows to a larger range instead of returning the same one.
				if ((elementNameRange.Contains(translatedSnapshotRange)) &&
					(translatedSnapshotRange.TextRange != elementNameRange))
				{
					return new TextSnapshotRange(astNodeSnapshotRange.Snapshot, elementNameRange);
				}

				// Select the attribute list when the search range lies inside it
				if (element.HasAttributes)
				{
					// HasAttributes guards these index reads, so the list has at least one entry.
					// The first and last attribute can be the same one.
					Ast.Implementation.ElementAttribute firstAttribute = element.Attributes[0];
					Ast.Implementation.ElementAttribute lastAttribute = element.Attributes[element.Attributes.Count - 1];
					if ((firstAttribute != null) &&
						(firstAttribute.StartOffset != null) &&
						(lastAttribute != null) &&
						(lastAttribute.EndOffset != null))
					{
						// Normalizing guards against a last attribute end that comes before the
						// first attribute start.
						TextRange attributesRange = new TextRange(firstAttribute.StartOffset.Value, lastAttribute.EndOffset.Value).NormalizedTextRange;
						// This has the same rule as for the name: a search that already equals the
						// attribute list moves on to the base range.
						if ((attributesRange.Contains(translatedSnapshotRange)) &&
							(translatedSnapshotRange.TextRange != attributesRange))
						{
							return new TextSnapshotRange(astNodeSnapshotRange.Snapshot, attributesRange);
						}
					}
				}
			}

			// This covers non-elements, deleted ranges, ranges from another document, and searches
			// not strictly inside the name or attribute list.
			return base.GetSnapshotRange(searchSnapshotRange, astNode, astNodeSnapshotRange);
		}
	}
}
