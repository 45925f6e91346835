namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Xml;
using QuaneniaSoftware.Text.Parsing;
using std = global::System;

/// <summary>
/// Provides indent support for the Xml language.
/// </summary>
public class XmlIndentProvider : QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IIndentProvider, QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IEditorDocumentTextChangeEventSink
{
	private const int WhitespaceTokenId = 12003;
	private const int StartTagStartDelimiterTokenId = 12007;
	private const int StartTagEndDelimiterTokenId = 12008;
	private const int EndTagStartDelimiterTokenId = 12016;

	/// <summary>
	/// Returns whether the specified reader is positioned between the end of a start tag and the start of an end tag on the same line.
	/// </summary>
	/// <param name="reader">The reader to use.</param>
	/// <returns><c>true</c> if the reader is positioned between the end of a start tag and the start of an end tag on the same line; otherwise, <c>false</c>.</returns>
	private bool EndTagMatchesStartTag(QuaneniaSoftware.Text.ITextSnapshotReader reader)
	{
		if (reader == null)
			throw new std::ArgumentNullException("reader");

		// Both scans stop at tokens on other lines, so only the line of the Enter press counts.
		int lineIndex = reader.SnapshotLine.Index;

		// Skip whitespace to locate the start of an end tag on the same line
		while (!reader.IsAtSnapshotEnd)
		{
			QuaneniaSoftware.Text.Lexing.IToken token = reader.Token;
			if ((token == null) || (token.StartPosition.Line != lineIndex))
				return false;

			if (token.Id == EndTagStartDelimiterTokenId)
				break;

			if (token.Id != WhitespaceTokenId)
				return false;

			// Only whitespace may separate the caret from the end-tag delimiter.
			reader.GoToNextToken();
		}

		if (reader.IsAtSnapshotEnd)
			return false;

		// Steps back from the end-tag delimiter to begin the backward scan for the start tag's
		// closing delimiter.
		reader.GoToPreviousToken();

		// Skip whitespace to locate the end of a start tag on the same line
		while (!reader.IsAtSnapshotStart)
		{
			QuaneniaSoftware.Text.Lexing.IToken token = reader.Token;
			if ((token == null) || (token.StartPosition.Line != lineIndex))
				return false;

			if (token.Id == StartTagEndDelimiterTokenId)
				return true;

			if (token.Id != WhitespaceTokenId)
				return false;

			reader.GoToPreviousToken();
		}

		// Reaching the snapshot start without a start-tag end delimiter means the caret is not
		// between tags.
		return false;
	}
	
	
	/// <inheritdoc />
	void QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanged(QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor editor, QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.EditorSnapshotChangedEventArgs e)
	{
		this.OnDocumentTextChanged(editor, e);
	}
	
	
	/// <inheritdoc />
	void QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanging(QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor editor, QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.EditorSnapshotChangingEventArgs e)
	{
		this.OnDocumentTextChanging(editor, e);
	}
	
	
	/// <summary>
	/// Gets the mode of this indent provider.
	/// </summary>
	public QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IndentMode Mode
	{
		get
		{
			return QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IndentMode.Smart;
		}
	}
	
	/// <summary>
	/// Returns the amount a line with the specified <see cref="TextSnapshotOffset" /> should be indented. If the snapshot location
	/// is deleted, the default indent amount is returned.
	/// </summary>
	/// <param name="snapshotOffset">The text snapshot offset pointing to the possible indented line.</param>
	/// <param name="defaultAmount">The default indent amount.</param>
	/// <returns>The amount a line with the specified <see cref="TextSnapshotOffset" /> should be indented.</returns>
	public int GetIndentAmount(QuaneniaSoftware.Text.TextSnapshotOffset snapshotOffset, int defaultAmount)
	{
		std::Nullable<int> lineIndex = default;
		int indentationAdjustment = 0;
		QuaneniaSoftware.Text.ITextSnapshotReader reader;
		QuaneniaSoftware.Text.ICodeDocument codeDocument;
		
		if (snapshotOffset.IsDeleted)
			return defaultAmount;
		
		codeDocument = snapshotOffset.Snapshot.Document as QuaneniaSoftware.Text.ICodeDocument;
		if (codeDocument == null)
			return defaultAmount;
		
		reader = snapshotOffset.Snapshot.GetReader(snapshotOffset.Offset);
		if (reader == null)
			return defaultAmount;

		// Aligns to the token start so the backward walk begins with the token before the one at
		// the offset.
		if (!reader.IsAtTokenStart)
			reader.GoToCurrentTokenStart();

		// Begin syntax aware logic to determine the final indent of this new line
		while (reader.GoToPreviousToken())
		{
			QuaneniaSoftware.Text.Lexing.IToken token = reader.Token;
			if (token == null)
				continue;

			switch (token.Id)
			{
				// A start-tag end delimiter seen earlier in the walk has already set the
				// adjustment before the line is resolved here.
				case StartTagStartDelimiterTokenId:
				case EndTagStartDelimiterTokenId:
					lineIndex = reader.SnapshotLine.Index;
					break;
				case StartTagEndDelimiterTokenId:
					// Indent further after a start tag that is not self-closing
					indentationAdjustment = (token.Length == 1 ? codeDocument.TabSize : 0);
					break;
			}

			if (lineIndex.HasValue)
				return (reader.Snapshot.Lines[lineIndex.Value].IndentAmount + indentationAdjustment);
		}

		// Used when no tag delimiter precedes the offset.
		return defaultAmount;
	}
	
	
	/// <inheritdoc />
	protected virtual void OnDocumentTextChanged(QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor editor, QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.EditorSnapshotChangedEventArgs e)
	{
		// If the editor object is null don't do anything
		if (editor == null)
			return;
		
		// If the document is read only don't do anything
		if (editor.Document.IsReadOnly)
			return;
		
		if ((e != null) && (e.TextChange != null))
		{
			if (e.TextChange.Source == editor.ActiveView)
			{
			// If the text change is user initiated and is an enter conduct custom indentation behavior
				if (!e.TextChange.IsRedo)
				{
					if (!e.TextChange.IsUndo)
					{
						if (e.TextChange != null)
						{
							if (e.TextChange.Type == QuaneniaSoftware.Text.TextChangeTypes.Enter)
							{
								// An Enter change is taken to hold one ranged operation whose
								// start is the caret before the line break.
								var textChangeOperation = (QuaneniaSoftware.Text.ITextChangeRangedOperation)e.TextChange.Operations[0];
								// The old snapshot is checked because the new one already holds
								// the line break.
								if (!(!this.EndTagMatchesStartTag(e.OldSnapshot.GetReader(textChangeOperation.StartOffset))))
								{
									QuaneniaSoftware.Text.ITextSnapshotLineCollection oldSnapshotLines = e.OldSnapshot.Lines;
									QuaneniaSoftware.Text.TextPosition oldSnapshotTextPosition = textChangeOperation.StartPosition;
									// The end tag gets the indent of the line the Enter was
									// pressed on, so it lines up with its start tag.
									int indentAmount = oldSnapshotLines[oldSnapshotTextPosition.Line].IndentAmount;
									string indentText = QuaneniaSoftware.Text.Utility.StringHelper.GetIndentText(editor.Document.AutoConvertTabsToSpaces, editor.Document.TabSize, indentAmount);
									// Inserted after the caret, this moves the end tag to its own
									// line while the caret stays on the new line.
									editor.ActiveView.InsertSurroundingText(string.Empty, "\r\n" + indentText);
								}
							}
						}
					}
				}
			}
		}
	}
	
	
	/// <inheritdoc />
	protected virtual void OnDocumentTextChanging(QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor editor, QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.EditorSnapshotChangingEventArgs e)
	{
	}
}
