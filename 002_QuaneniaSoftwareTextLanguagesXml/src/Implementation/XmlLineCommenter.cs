using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Lexing;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

/// <summary>Represents a line-based commenter for the XML language.</summary>
public class XmlLineCommenter : RangeLineCommenter
{
	/// <summary>Initializes a new instance of the <see cref="XmlLineCommenter" /> class.</summary>
	public XmlLineCommenter()
	{
		StartDelimiter = "<!--";
		EndDelimiter = "-->";
	}

	/// <summary>Applies comments to the specified text position ranges.</summary>
	/// <param name="snapshot">The snapshot that owns the text.</param>
	/// <param name="positionRanges">The collection of text position ranges to comment.</param>
	/// <param name="options">
	/// A <see cref="T:QuaneniaSoftware.Text.ITextChangeOptions" /> that represents options to use to process the change operation.
	/// </param>
	public override void Comment(ITextSnapshot snapshot, ITextPositionRangeCollection positionRanges, ITextChangeOptions options)
	{
		// This applies only to a single empty selection, i.e. a caret; multiple ranges or a real
		// selection go to the base unchanged.
		if (snapshot != null && positionRanges != null && positionRanges.Count == 1)
		{
			TextPositionRange textPositionRange = positionRanges[0];
			if (textPositionRange.IsZeroLength)
			{
				TextPosition startPosition = textPositionRange.StartPosition;
				if (startPosition.Line < snapshot.Lines.Count)
				{
					ITextSnapshotLine textSnapshotLine = snapshot.Lines[startPosition.Line];
					// The range runs from the first non-whitespace column to line end, so
					// indentation stays outside the inserted comment delimiters.
					TextPositionRange textPositionRange2 = new TextPositionRange(startPosition.Line, textSnapshotLine.FirstNonWhitespaceCharacterOffset - textSnapshotLine.StartOffset, startPosition.Line, textSnapshotLine.Length);
					// On a blank or whitespace-only line the range stays empty, and the original
					// caret range is passed on.
					if (!textPositionRange2.IsZeroLength)
					{
						positionRanges = TextPositionRange.CreateCollection(textPositionRange2, createReadOnly: false);
					}
				}
			}
		}

		base.Comment(snapshot, positionRanges, options);
	}

	/// <summary>Finds the comment text range in the specified snapshot range.</summary>
	/// <param name="snapshotRange">The snapshot range to search.</param>
	/// <returns>A nullable <see cref="T:QuaneniaSoftware.Text.TextRange" />.</returns>
	protected override TextRange? FindCommentTextRange(TextSnapshotRange snapshotRange)
	{
		if (snapshotRange.IsDeleted)
		{
			return null;
		}

		// The base search runs first; the token walk below is used only when it finds nothing.
		TextRange? textRange = base.FindCommentTextRange(snapshotRange);
		if (!textRange.HasValue)
		{
			ITextSnapshotReader reader = snapshotRange.Snapshot.GetReader(snapshotRange.StartOffset);
			IToken token = reader.Token;
			if (token != null)
			{
				switch (token.Id)
				{
					case 12019:
						if (!reader.IsAtTokenStart)
						{
							// Moves back to the start of the token with id 12019 so that the range
							// begins at that token's first character.
							reader.Offset = token.StartOffset;
						}

						break;
					case 12020:
					case 12018:
						// From a token with id 12018 or 12020, the reader walks back to the
						// nearest preceding token with id 12019.
						reader.GoToPreviousTokenWithId(12019);
						break;
				}

				token = reader.Token;
				if (token != null && token.Id == 12019)
				{
					int startOffset = token.StartOffset;
					reader.ReadToken();
					// The range is extended over consecutive tokens with id 12018, and a token
					// with id 12020 ends the walk inclusively; any other token stops it with that
					// token excluded.
					while (!reader.IsAtSnapshotEnd)
					{
						IToken token2 = reader.ReadToken();
						if (token2 == null || (token2.Id != 12018 && token2.Id != 12020))
						{
							break;
						}

						token = token2;
						if (token2.Id == 12020)
						{
							break;
						}
					}

					textRange = new TextRange(startOffset, token.EndOffset);
				}
			}
		}

		return textRange;
	}
}
