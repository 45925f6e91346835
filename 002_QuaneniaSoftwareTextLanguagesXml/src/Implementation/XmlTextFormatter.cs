/*
 * Reformats XML by walking lexer tokens with a snapshot reader and queueing whitespace edits into
 * one text change. Format chooses either the whole snapshot or each selection range, and
 * FormatRanges scans from the start of the snapshot up to the end of the last range. A
 * FormatCursor tracks nesting and is reset whenever the reader passes the end of the current
 * range. Each token id picks a case that may replace the token's text, insert a line break before
 * it or choose its indent depth; after the switch, indentation and replacements are written. Every
 * helper that moves the reader restores its offset before returning, so the main loop's position
 * is kept.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Utility;

#endregion

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation {

  /// <summary>
  /// Provides XML formatting functionality.
  /// </summary>
  public partial class XmlTextFormatter : ITextFormatter {

    private XmlAttributeSpacingMode attributeSpacingMode;
    private XmlElementSpacingMode elementSpacingMode;
    private int tagWrapLength;

    /// <summary>
    /// Gets/sets the <see cref="XmlAttributeSpacingMode"/> to be used.
    /// </summary>
    /// <value>The <see cref="XmlAttributeSpacingMode"/> to be used.</value>
    public XmlAttributeSpacingMode AttributeSpacingMode {
      get { return this.attributeSpacingMode; }
      set { this.attributeSpacingMode = value; }
    }

    /// <summary>
    /// Gets/sets the <see cref="XmlElementSpacingMode"/> to be used.
    /// </summary>
    /// <value>The <see cref="XmlElementSpacingMode"/> to be used.</value>
    public XmlElementSpacingMode ElementSpacingMode {
      get { return this.elementSpacingMode; }
      set { this.elementSpacingMode = value; }
    }

    /// <summary>
    /// Formats the specified snapshot.
    /// </summary>
    /// <param name="snapshot">The text snapshot to format.</param>
    /// <param name="selectionPositionRanges">
    /// A collection of <see cref="TextPositionRange"/> objects representing the current selection.  The
    /// collection must contain at least one range.
    /// </param>
    /// <param name="mode">The format mode to use.</param>
    public void Format(ITextSnapshot snapshot, ITextPositionRangeCollection selectionPositionRanges, TextFormatMode mode = TextFormatMode.Selection) {

      if (snapshot == null) throw new ArgumentNullException(nameof(snapshot));
      // A null collection and an empty one both raise ArgumentNullException.
      if ((selectionPositionRanges == null) || (selectionPositionRanges.Count == 0)) throw new ArgumentNullException(nameof(selectionPositionRanges));

      var textChangeOptions = new TextChangeOptions() {
        OffsetDelta = TextChangeOffsetDelta.SequentialOnly,
        RetainSelection = true,
      };
      var textChange = snapshot.Document.CreateTextChange(TextChangeTypes.AutoFormat, textChangeOptions);

      // Document mode ignores the selection ranges, though they must still be non-empty; Selection
      // mode converts each position range to an offset range on the same snapshot.
      var textSnapshotRanges = (mode == TextFormatMode.Document) 
        ? new[] { snapshot.SnapshotRange } 
        : selectionPositionRanges.Select((pr) => new TextSnapshotRange(snapshot, snapshot.PositionRangeToTextRange(pr))).ToArray();

      this.FormatRanges(textSnapshotRanges);

      textChange.Apply();
    }

    /// <summary>
    /// Gets/sets the length at which to wrap at nodes.  This value can be 0 or negative to disable tag wrapping.
    /// </summary>
    /// <value>The tag wrap length.</value>
    public int TagWrapLength {
      get { return this.tagWrapLength; }
      set { this.tagWrapLength = value; }
    }

    private bool IsTagWrapEnabled => this.TagWrapLength > 0;

    [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "QuaneniaSoftware.Text.ITextChange.InsertText(System.Int32,System.String)")]
    private void FormatRanges(TextSnapshotRange[] textSnapshotRanges) {
      if ((textSnapshotRanges == null) || (textSnapshotRanges.Length == 0)) return;

      // The last range supplies both the snapshot and the scan's end offset, so the ranges are
      // expected to share one snapshot and be in increasing order for the index below to step
      // through them.
      TextSnapshotRange textSnapshotRangeLast = textSnapshotRanges[textSnapshotRanges.Length - 1];
      var textSnapshot = textSnapshotRangeLast.Snapshot;
      if (textSnapshot == null) return;

      // Scanning starts at offset 0 rather than at the first range, so text before that range
      // still builds up nesting depth and open tags, while edits there are skipped.
      var textSnapshotReader = textSnapshot.GetReader(0);
      textSnapshotReader.Options.PrimaryScanDirection = TextScanDirection.Forward;
      // The token buffer is capped at 100000 characters or the last range's length, whichever is
      // smaller.
      textSnapshotReader.Options.InitialTokenLoadBufferLength = Math.Min(100000, textSnapshotRangeLast.Length);
      textSnapshotReader.Options.DefaultTokenLoadBufferLength = textSnapshotReader.Options.InitialTokenLoadBufferLength;

      var textDocument = textSnapshot.Document;
      if (textDocument == null) return;
      var textChangeOptions = new TextChangeOptions() {
        RetainSelection = true,
        OffsetDelta = TextChangeOffsetDelta.SequentialOnly,
      };
      var textChange = textDocument.CreateTextChange(TextChangeTypes.AutoFormat, textChangeOptions);

      int tabSize = textDocument.TabSize;
      bool convertTabsToSpaces = textDocument.AutoConvertTabsToSpaces;

      int textSnapshotRangeIndex = 0;
      var state = new FormatCursor(textSnapshotRanges[textSnapshotRangeIndex]);

      // Stops at a missing token, at the end of the last range or at the end of the snapshot, so
      // the range index below cannot pass the last range.
      while ((textSnapshotReader.Token != null) && (textSnapshotReader.Offset < textSnapshotRangeLast.EndOffset) && !textSnapshotReader.IsAtSnapshotEnd) {

        // Check if the token is beyond the current text snapshot range
        if (textSnapshotReader.Offset >= state.GetCurrentRange().EndOffset)
          state.ResetTo(textSnapshotRanges[++textSnapshotRangeIndex]);

        // TokenText is read before ReadToken, so it belongs to the token ReadToken returns;
        // afterwards the reader's Token is the following one.
        string stateText = textSnapshotReader.TokenText;
        var stateToken = textSnapshotReader.ReadToken();
        // By default a token is indented to the current nesting depth; cases set this to null to
        // leave indentation alone or raise it by one.
        int? formattedIndentDepth = state.GetOffset();
        string replacementText = null;
        switch (stateToken?.Id) {

          case 12003: {
            formattedIndentDepth = null;
            // Text at the very start of the document is removed entirely.
            if (stateToken.StartOffset <= 0) {
              replacementText = string.Empty;
              break;
            }
            int previousTokenId = PeekPreviousToken(textSnapshotReader)?.Id ?? -2;
            int nextTokenId = textSnapshotReader.Token?.Id ?? -2;
            bool requiresLineBreak = this.RequiresLineBreak(state, previousTokenId, nextTokenId);
            bool hasLineBreak = (stateText.LastIndexOfAny(new[] { '\r', '\n' }) != -1);
            if (requiresLineBreak | hasLineBreak) {
              if (hasLineBreak) {
                switch (this.ElementSpacingMode) {
                  case XmlElementSpacingMode.Preserve:
                    // Preserve keeps the line breaks but drops spaces.
                    replacementText = stateText.Replace(" ", string.Empty);
                    break;
                  case XmlElementSpacingMode.NormalizeEmptyLines:
                    // Example: text holding three '\n' characters becomes "\n\n", so at most one
                    // empty line survives.
                    int lineBreakCount = Math.Min(2, stateText.Count((ch) => ch == '\n'));
                    replacementText = new string('\n', lineBreakCount);
                    break;
                  case XmlElementSpacingMode.RemoveEmptyLines:
                    replacementText = Environment.NewLine;
                    break;
                }
              }
              else
                replacementText = Environment.NewLine;
            }
            else if (!state.IsAtLineStart())
              replacementText = " ";
            break;
          }

          case 12000:
          case 12001:
          case 12002:
            // Only inside a tag whose content sits apart, and only past the range start, do these
            // tokens get a new line before them; the listed previous ids already end in or allow
            // no break.
            if ((state.PeekTag()?.HasContent() ?? false) && (stateToken.StartOffset > state.GetCurrentRange().StartOffset)) {
              switch (PeekPreviousToken(textSnapshotReader)?.Id) {
                case 12000:
                case 12001:
                case 12002:
                case 12003:
                case 12017:
                case 12020:
                case 12029:
                  break;
                default:
                  if (this.RequiresLineBreak(state, PeekPreviousToken(textSnapshotReader)?.Id ?? -2, stateToken.Id)) {
                    textChange.InsertText(stateToken.StartOffset, Environment.NewLine);
                    state.ResetIndent();
                  }
                  break;
              }
            }
            break;

          case 12028:
            // Same rule as above, but the previous token is checked through IsLineBreakAllowed.
            if ((state.PeekTag()?.HasContent() ?? false) && IsLineBreakAllowed(textSnapshotReader) && (stateToken.StartOffset > state.GetCurrentRange().StartOffset)) {
              textChange.InsertText(stateToken.StartOffset, Environment.NewLine);
              state.ResetIndent();
            }
            break;

          case 12007:
          case 12019:
          case 12022:
          case 12025:
          case 12030:
            // Only 12007 opens a tag-state entry; all five ids get a new line before them unless
            // the previous token is one of 12000 to 12003.
            if (stateToken.Id == 12007)
              state.PushTag();
            if (IsLineBreakAllowed(textSnapshotReader) && (stateToken.StartOffset > state.GetCurrentRange().StartOffset)) {
              textChange.InsertText(stateToken.StartOffset, Environment.NewLine);
              state.ResetIndent();
            }
            break;

          case 12009: {
            // The indent count grows by the token's length, and the trimmed text becomes the
            // innermost tag's name; in SeparateLines mode the wrap decision is made once here per
            // tag.
            state.SetIndent(state.GetIndent() + stateToken.Length);
            var tagState = state.PeekTag();
            if (tagState != null) {
              tagState.SetTagName(stateText.Trim());
              if (this.AttributeSpacingMode == XmlAttributeSpacingMode.SeparateLines)
                tagState.SetWrapAttribute(IsAttributeWrapNeeded(textSnapshotReader));
            }
            break;
          }

          case 12010: {
            formattedIndentDepth = state.GetOffset() + 1;
            // The opening tag's measured length is added to the indent count, or 0 when it cannot
            // be measured.
            int openingTagLength = pvtGetOpeningTagLength(textSnapshotReader).GetValueOrDefault();
            state.SetIndent(state.GetIndent() + openingTagLength);
            break;
          }

          case 12013:
            formattedIndentDepth = state.GetOffset() + 1;
            // Line breaks and spaces are stripped, and the remaining length is added to the indent
            // count.
            replacementText = stateText.Replace(Environment.NewLine, string.Empty).Replace(" ", string.Empty);
            state.SetIndent(state.GetIndent() + replacementText.Length);
            break;

          case 12006: {
            formattedIndentDepth = null;
            int previousTokenId = PeekPreviousToken(textSnapshotReader)?.Id ?? -2;
            int nextTokenId = textSnapshotReader.Token?.Id ?? -2;
            // Text between a 12010 and a 12013 token is removed outright.
            if ((previousTokenId == 12010) && (nextTokenId == 12013)) {
              replacementText = string.Empty;
              break;
            }

            int? tagWhitespaceLength = pvtGetOpeningTagLength(textSnapshotReader);

            // Counts the one separator character before comparing against the wrap length.
            state.SetIndent(state.GetIndent() + 1);

            switch (this.AttributeSpacingMode) {
              case XmlAttributeSpacingMode.Inline:
              case XmlAttributeSpacingMode.NormalizeWhitespace:
                // Example: with TagWrapLength 80, an indent count of 70 and a measured length of
                // 15, 85 exceeds 80 so a new line is used; in Inline mode the text is otherwise
                // left unchanged.
                if (this.IsTagWrapEnabled && tagWhitespaceLength.HasValue && (state.GetIndent() + tagWhitespaceLength.Value > this.TagWrapLength))
                  replacementText = Environment.NewLine;
                else if (this.AttributeSpacingMode == XmlAttributeSpacingMode.NormalizeWhitespace)
                  replacementText = " ";
                break;

              // Separate and normalize all tag attributes
              case XmlAttributeSpacingMode.SeparateLines:
                replacementText = " ";
                if (tagWhitespaceLength.HasValue) {
                  // A tag flagged for wrapping puts every attribute on its own line; otherwise
                  // only the first one after the tag name wraps, and only when the line would be
                  // too long.
                  if (state.PeekTag()?.GetWrapAttribute() == true)
                    replacementText = Environment.NewLine;
                  else if ((previousTokenId == 12009) && this.IsTagWrapEnabled && (state.GetIndent() + tagWhitespaceLength.Value > this.TagWrapLength))
                    replacementText = Environment.NewLine;
                }
                break;
            }
            break;
          }

          case 12008: {
            formattedIndentDepth = state.GetOffset() + 1;
            // For the text "<" the nesting depth grows and the parent tag records whether its
            // content sits on separate lines; any other text closes the tag state.
            if (stateText == "<") {
              state.IncrementOffset();
              var parentTagState = state.PeekTag();
              if (parentTagState != null)
                parentTagState.SetHasContent(HasSeparateContent(textSnapshotReader, state));
              break;
            }
            if (this.AttributeSpacingMode != XmlAttributeSpacingMode.Inline) {
              // Outside Inline mode a space is inserted when the previous token is 12014.
              if ((PeekPreviousToken(textSnapshotReader)?.Id == 12014) && (stateToken.StartOffset >= state.GetCurrentRange().StartOffset)) {
                textChange.InsertText(stateToken.StartOffset, " ");
                state.SetIndent(state.GetIndent() + 1);
              }
            }
            state.PopTag();
            break;
          }

          case 12016: {
            // Because the reader has already advanced, this is the text of the token after 12016,
            // compared against the name stored for the tag being closed.
            string tagName = textSnapshotReader.TokenText.Trim();
            var tagMetaData = state.PeekTag();
            state.DecrementOffset();
            state.PopTag();
            // A new line is skipped only when the closed tag had no separate content and the names
            // match.
            if ((tagMetaData == null) || tagMetaData.HasContent() || (tagMetaData.GetTagName() != tagName)) {
              if (stateToken.StartOffset >= state.GetCurrentRange().StartOffset) {
                if (PeekPreviousToken(textSnapshotReader)?.Id != 12003) {
                  textChange.InsertText(stateToken.StartOffset, Environment.NewLine);
                  state.ResetIndent();
                }
                // Uses the depth after the decrement, one less than the value captured before the
                // switch.
                formattedIndentDepth = state.GetOffset();
              }
            }
            break;
          }

          case 12015:
            replacementText = stateText.Trim();
            break;
        }

        if (stateToken != null) {
          // Check and format indent of token
          if (formattedIndentDepth.HasValue && !state.IsAtLineStart()) {
            string indentText = StringHelper.GetIndentText(convertTabsToSpaces, tabSize, formattedIndentDepth.Value * tabSize);
            if (!string.IsNullOrEmpty(indentText)) {
              if (stateToken.StartOffset >= state.GetCurrentRange().StartOffset)
                textChange.InsertText(stateToken.StartOffset, indentText);
            }
            // The flag is set even when the token lies before the range and nothing was inserted.
            state.SetAtLineStart(true);
          }

          // Format whitespace if required
          if (replacementText != null) {
            if (stateText != replacementText) {
              var currentRange = state.GetCurrentRange();
              // Whitespace starting before the range is still replaced when it reaches into the range
              if ((stateToken.StartOffset >= currentRange.StartOffset)
                || ((stateToken.Id == 12003)
                  && ((stateToken.EndOffset >= currentRange.StartOffset)
                    || ((stateToken.StartOffset < currentRange.EndOffset) && (stateToken.EndOffset >= currentRange.EndOffset))))) {
                textChange.ReplaceText(stateToken.TextRange, replacementText);
              }
            }
            // Any replacement holding a new line resets the line state, even when the text was
            // unchanged or the token lay outside the range.
            if (replacementText.Contains(Environment.NewLine)) state.ResetIndent();
          }
        }
      }

      // All inserts and replaces were queued with offsets in the unmodified snapshot, in
      // increasing order, and are applied together here.
      textChange.Apply();
    }

    /// <summary>
    /// Finds the 12010 token at or after the current position, stepping back first from a 12013,
    /// and measures from its start to the end of the next 12014 unless a 12008 comes first.
    /// Example: a 12010 starting at 10 and a 12014 ending at 35 gives 25; null when no such pair is
    /// found.
    /// </summary>
    private static int? pvtGetOpeningTagLength(ITextSnapshotReader textSnapshotReader) {
      int? result = null;
      int originalOffset = textSnapshotReader.Offset;

      var newLineToken = textSnapshotReader.Token;
      if ((newLineToken != null) && (newLineToken.Id == 12013))
        newLineToken = textSnapshotReader.ReadTokenReverse();

      if (newLineToken != null) {
        switch (newLineToken.Id) {
          case 12008:
          case 12010:
            break;
          default:
            textSnapshotReader.GoToNextTokenWithId(12010, 12008);
            break;
        }
      }

      newLineToken = textSnapshotReader.Token;
      if ((newLineToken != null) && (newLineToken.Id == 12010)) {
        int tagStartIndex = newLineToken.StartOffset;
        textSnapshotReader.GoToNextTokenWithId(12014, 12008);
        if (textSnapshotReader.Token?.Id == 12014) {
          result = textSnapshotReader.Token.EndOffset - tagStartIndex;
        }
      }

      // Put us back where we started
      textSnapshotReader.Offset = originalOffset;

      return result;
    }

    private static bool IsLineBreakAllowed(ITextSnapshotReader textSnapshotReader) {
      // A line break is refused when the token before the current one is one of 12000 to 12003.
      switch (PeekPreviousToken(textSnapshotReader)?.Id) {
        case 12000:
        case 12001:
        case 12002:
        case 12003:
          return false;
        default:
          return true;
      }
    }

    private static QuaneniaSoftware.Text.Lexing.IToken PeekPreviousToken(ITextSnapshotReader textSnapshotReader) {
      int originalOffset = textSnapshotReader.Offset;
      // The reader already sits on the token after the one being processed, so going back two
      // tokens reaches the one before it.
      textSnapshotReader.GoToPreviousToken(2);
      QuaneniaSoftware.Text.Lexing.IToken token = textSnapshotReader.Token;
      textSnapshotReader.Offset = originalOffset;
      return token;
    }
    
    private static bool HasSeparateContent(ITextSnapshotReader textSnapshotReader, FormatCursor state) {
      bool? result = null;
      int originalOffset = textSnapshotReader.Offset;
      TextPosition textPosition = textSnapshotReader.Position;
      textSnapshotReader.ReadTokenReverse();

      while (!result.HasValue && textSnapshotReader.GoToNextTokenWithId(12003, 12029, 12016, 12019, 12025, 12030, 12005, 12022, 12011, 12007)) {
        if (textSnapshotReader.Position.Line != textPosition.Line) {
          result = true;
        }
        else {
          switch (textSnapshotReader.Token?.Id) {
            case 12003:
            case 12029:
              break;
            case 12016:
              textSnapshotReader.ReadToken();
              string tagName = textSnapshotReader.TokenText.Trim();
              result = (state.PeekTag()?.GetTagName() != tagName);
              break;
            default:
              result = true;
              break;
          }
        }
      }

      textSnapshotReader.Offset = originalOffset;
      return result.GetValueOrDefault();
    }

    /// <summary>
    /// True only when two searches in a row for 12010 or 12008 both stop on a 12010.
    /// </summary>
    private static bool IsAttributeWrapNeeded(ITextSnapshotReader textSnapshotReader) {
      bool result = false;
      int originalOffset = textSnapshotReader.Offset;
      if (textSnapshotReader.GoToNextTokenWithId(12010, 12008) && (textSnapshotReader.Token?.Id == 12010)
        && textSnapshotReader.GoToNextTokenWithId(12010, 12008)) {
        result = (textSnapshotReader.Token?.Id == 12010);
      }
      textSnapshotReader.Offset = originalOffset;
      return result;
    }

    /// <summary>
    /// Either side can force a break: the first set of previous ids or next ids always does, while
    /// previous 12008 or 12029 and next 12016 or 12028 do only when the innermost tag's content
    /// sits apart. The value -2, used when a token is missing, matches no case.
    /// </summary>
    private bool RequiresLineBreak(FormatCursor state, int previousTokenId, int nextTokenId) {
      bool flag = false;
      switch (previousTokenId) {
        case 12017:
        case 12020:
        case 12023:
        case 12026:
        case 12031:
          flag = true;
          break;
        case 12008:
        case 12029:
          flag |= state.PeekTag()?.HasContent() ?? false;
          break;
      }
      switch (nextTokenId) {
        case 12007:
        case 12019:
        case 12022:
        case 12025:
        case 12030:
          flag = true;
          break;
        case 12016:
        case 12028:
          flag |= state.PeekTag()?.HasContent() ?? false;
          break;
      }
      return flag;
    }
  }
}
