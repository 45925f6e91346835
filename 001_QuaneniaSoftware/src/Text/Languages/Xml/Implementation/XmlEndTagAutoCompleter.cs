namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Xml;
using std = global::System;
using System.Linq;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

/// <inheritdoc cref="IXmlEndTagAutoCompleter"/>
public class XmlEndTagAutoCompleter : IXmlEndTagAutoCompleter
{
	private const int StartTagLexicalStateId = 1;
	private const int EndTagLexicalStateId = 2;

	private const int EndTagTextTokenId = 12006;
	private const int StartTagStartDelimiterTokenId = 12007;
	private const int StartTagEndDelimiterTokenId = 12008;
	private const int StartTagNameTokenId = 12009;
	private const int TagBoundaryTokenId = 12011;
	private const int EndTagNameTokenId = 12015;
	
	
	/// <summary>
	/// Auto-completes a start tag that was just closed by inserting its end tag.
	/// </summary>
	/// <param name="view">The view to examine.</param>
	/// <param name="reader">The reader positioned at the caret.</param>
	private void AutoCompleteStartTag(QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IEditorView view, ITextSnapshotReader reader)
	{
		// Saved before the reverse read moves the reader, so insertions land at the caret and the
		// later search can restart from it.
		int offset = reader.Offset;
		
		// Only continue if a start tag was just closed with a single-character delimiter
		IToken token = reader.ReadTokenReverse();
		// A delimiter longer than one character means the tag closed another way and gets no end
		// tag.
		if ((token == null) || (token.Id != StartTagEndDelimiterTokenId) || (token.Length != 1))
			return;
		
		// Locate the name of the start tag
		string tagName = null;
		while (reader.GoToPreviousToken())
		{
			int tokenId = reader.Token.Id;
			// Reaching the opening delimiter first means the start tag has no name token, so
			// nothing is completed.
			if (tokenId == StartTagStartDelimiterTokenId)
				return;
			
			if (tokenId == StartTagNameTokenId)
			{
				// Trimmed so surrounding whitespace in the token does not become part of the
				// inserted end tag.
				tagName = reader.TokenText.Trim();
				break;
			}
		}
		
		if (tagName == null)
			return;
		
		IXmlContext context = new XmlContextFactory().CreateContext(new TextSnapshotOffset(reader.Snapshot, reader.Offset));
		if (!HasTargetElement(context))
		{
			// With no target element the text goes one character before the caret, ahead of the
			// delimiter just typed, and nothing else is inserted.
			reader.Snapshot.Document.InsertText(TextChangeTypes.AutoComplete, offset - 1, QuaneniaSoftware.Internal.StringResolver.hBG(822), new TextChangeOptions() { RetainSelection = true });
			return;
		}
		
		// Restores the reader to the caret because the name search walked it backward.
		reader.Offset = offset;
		// The inserted text follows the caret and the selection is retained, so the caret stays
		// between the start tag and its new end tag.
		if (IsEndTagRequired(reader, tagName))
			reader.Snapshot.Document.InsertText(TextChangeTypes.AutoComplete, offset, QuaneniaSoftware.Internal.StringResolver.hBG(1046) + tagName + QuaneniaSoftware.Internal.StringResolver.hBG(828), new TextChangeOptions() { CheckReadOnly = true, RetainSelection = true });
	}
	
	
	/// <summary>
	/// Auto-completes an end tag that is being typed.
	/// </summary>
	/// <param name="view">The view to examine.</param>
	/// <param name="reader">The reader positioned at the caret.</param>
	private void AutoCompleteEndTag(QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IEditorView view, ITextSnapshotReader reader)
	{
		int offset = reader.Offset;
		
		IToken token = reader.ReadTokenReverse();
		if ((token == null) || (token.Id != EndTagTextTokenId))
			return;
		
		// The closing text is added only when the typed end-tag text ends with the resolved
		// string, so text that does not match gets no insertion.
		if (reader.TokenText.EndsWith(QuaneniaSoftware.Internal.StringResolver.hBG(822)))
			reader.Snapshot.Document.InsertText(TextChangeTypes.AutoComplete, offset, QuaneniaSoftware.Internal.StringResolver.hBG(828));
	}
	
	
	/// <summary>
	/// Returns whether no following tag was found or the next end tag has a different name.
	/// </summary>
	/// <param name="reader">The reader to use.</param>
	/// <param name="tagName">The name of the start tag.</param>
	/// <returns><c>true</c> if an end tag should be inserted; otherwise, <c>false</c>.</returns>
	private static bool IsNextEndTagMismatched(ITextSnapshotReader reader, string tagName)
	{
		// When the reader already sits on one of the three stop tokens it is examined in place
		// rather than searched forward.
		bool searchNeeded = true;
		if (reader.Token != null)
		{
			switch (reader.Token.Id)
			{
				case StartTagStartDelimiterTokenId:
				case TagBoundaryTokenId:
				case EndTagNameTokenId:
					searchNeeded = false;
					break;
			}
		}
		
		// With no later tag at all, nothing can close the start tag, so an end tag is required.
		if (searchNeeded && !reader.GoToNextTokenWithId(new int[] { StartTagStartDelimiterTokenId, EndTagNameTokenId, TagBoundaryTokenId }))
			return true;
		
		// A following start tag or tag boundary means nothing here is mismatched, and the decision
		// falls to the parse tree.
		return (reader.Token != null) && (reader.Token.Id == EndTagNameTokenId) && (reader.TokenText != tagName);
	}
	
	
	/// <summary>
	/// Returns whether an end tag should be inserted for the start tag with the specified name.
	/// </summary>
	/// <param name="reader">The reader to use.</param>
	/// <param name="tagName">The name of the start tag.</param>
	/// <returns><c>true</c> if an end tag should be inserted; otherwise, <c>false</c>.</returns>
	private static bool IsEndTagRequired(ITextSnapshotReader reader, string tagName)
	{
		int offset = reader.Offset;
		
		if (IsNextEndTagMismatched(reader, tagName))
			return true;
		
		var codeDocument = reader.Snapshot.Document as ICodeDocument;
		if (codeDocument == null)
			return false;
		
		var parseData = codeDocument.ParseData as IXmlParseData;
		// Stale parse data from an older snapshot would describe the wrong element hierarchy.
		if ((parseData == null) || (((IParseErrorProvider)parseData).Snapshot != codeDocument.CurrentSnapshot))
		{
			// Ensure this thread has the latest code document parse data
			if (AmbientParseRequestDispatcherProvider.Dispatcher != null)
				AmbientParseRequestDispatcherProvider.Dispatcher.WaitForParse(ParseRequest.GetParseHashKey(codeDocument));
			
			// Read again because the wait may have replaced the parse data; it may still be null
			// if no dispatcher ran a parse.
			parseData = codeDocument.ParseData as IXmlParseData;
			if (parseData == null)
				return false;
		}
		
		// Uses the saved caret offset, since the forward search moved the reader.
		IXmlContext context = new XmlContextFactory().CreateContext(new TextSnapshotOffset(reader.Snapshot, offset));
		if (context.ElementHierarchy == null)
			return false;
		
		IXmlElementContext element = context.ElementHierarchy.LastOrDefault();
		if (element == null)
			return false;
		
		// The innermost element needs an end tag when it has none or its end tag carries another
		// name.
		if (!element.EndTagSnapshotRange.HasValue || !IsEndTagNamed(element.EndTagSnapshotRange.Value, tagName))
			return true;
		
		// Look for an unclosed ancestor element with the same name
		for (int index = context.ElementHierarchy.Count - 2; index >= 0; index--)
		{
			element = context.ElementHierarchy[index];
			if (element.StartTagNameSnapshotRange.Text != tagName)
				break;
			
			if (!element.EndTagSnapshotRange.HasValue)
				return true;
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Returns whether the specified context has a target element.
	/// </summary>
	/// <param name="context">The context to examine.</param>
	/// <returns><c>true</c> if the context has a target element; otherwise, <c>false</c>.</returns>
	private static bool HasTargetElement(IXmlContext context)
	{
		return context.TargetElement != null;
	}
	
	
	/// <summary>
	/// Returns whether the end tag in the specified range has the specified name.
	/// </summary>
	/// <param name="endTagSnapshotRange">The range of the end tag.</param>
	/// <param name="tagName">The name to compare.</param>
	/// <returns><c>true</c> if the end tag has the specified name; otherwise, <c>false</c>.</returns>
	private static bool IsEndTagNamed(TextSnapshotRange endTagSnapshotRange, string tagName)
	{
		// Three characters cover the two leading and one trailing delimiter characters, so
		// anything this short has no name.
		if (endTagSnapshotRange.AbsoluteLength <= 3)
			return false;
		
		// For an end tag of length 7 the name is the 4 characters from index 2, trimmed before
		// comparison.
		return endTagSnapshotRange.Text.Substring(2, endTagSnapshotRange.AbsoluteLength - 3).Trim() == tagName;
	}
	
	
	/// <inheritdoc cref="IXmlEndTagAutoCompleter.AutoComplete"/>
	public void AutoComplete(QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IEditorView view)
	{
		if (view == null)
			throw new std::ArgumentNullException ("view");
		
		var reader = view.GetReader();
		if (reader == null)
			return;
		
		// Don't try to auto-complete if we're sitting right after the start of the document
		if (reader.IsAtSnapshotStart)
			return;

		var token = reader.Token;
		if (token != null)
		{
			// The lexical state of the token at the caret decides whether a start tag or an end
			// tag is being completed.
			switch (token.LexicalStateId)
			{
				case StartTagLexicalStateId:
					this.AutoCompleteStartTag(view, reader);
					break;
				case EndTagLexicalStateId:
		
					if (token.Id == EndTagTextTokenId)
						this.AutoCompleteEndTag(view, reader);
					break;
			}
		}
	}
}
