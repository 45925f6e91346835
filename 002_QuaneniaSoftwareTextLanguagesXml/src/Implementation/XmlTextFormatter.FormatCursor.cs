/*
 * Holds the formatter's per-range scanning state: a nesting depth (offset), a flag telling whether
 * indentation has already been written on the current line, the range being formatted, a running
 * column-like indent count, and a stack of TagState records for open tags. The tag stack is pushed
 * on tag openings and popped on closings, and ResetTo wipes every piece of state when the scan
 * moves into the next range. TagState keeps a tag's name, whether its content sits apart from it,
 * and a per-tag attribute-wrapping decision.
 */
using System;
using System.Linq;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation {
  public partial class XmlTextFormatter {

    private class FormatCursor {
      /// <summary>
      /// The top of the stack is the innermost open tag; PeekTag and PopTag tolerate an empty
      /// stack.
      /// </summary>
      private System.Collections.Generic.Stack<TagState> tags = new System.Collections.Generic.Stack<TagState>();
  
      private int offset;
      private bool atLineStart;
      private TextSnapshotRange currentRange;
      private int indent;

      public FormatCursor(TextSnapshotRange textSnapshotRange) {
        ResetTo(textSnapshotRange);
      }

      #region Tag Metadata
      public TagState PeekTag() => (tags.Any()) ? tags.Peek() : null;

      public void PopTag() {
        if (tags.Count > 0) tags.Pop();
      }
      public void PushTag() {
        tags.Push(new TagState());
        // Overwrites rather than adds, so each new tag starts its indent count at 1.
        SetIndent(1);
      }
      #endregion

      #region Attributes      
      /// <summary>
      /// Clamped at 0, so extra closings cannot make the depth negative.
      /// </summary>
      public void DecrementOffset() => this.SetOffset(Math.Max(0, GetOffset() - 1));
      public void IncrementOffset() => this.SetOffset(GetOffset() + 1);

      public int GetOffset() => this.offset;
      private void SetOffset(int value) => this.offset = value;

      public bool IsAtLineStart() => this.atLineStart;
      public void SetAtLineStart(bool value) => this.atLineStart = value;

      public void ResetTo(TextSnapshotRange textRange) {
        this.ResetIndent();
        this.SetOffset(0);
        this.SetCurrentRange(textRange);
        this.SetIndent(0);
        // Clearing the stack means nesting seen in an earlier range is not carried into the next
        // one.
        tags.Clear();
      }
      public TextSnapshotRange GetCurrentRange() => this.currentRange;
      private void SetCurrentRange(TextSnapshotRange snapshotRange) => this.currentRange = snapshotRange;
      
      public void ResetIndent() {
        this.SetAtLineStart(false);
        this.SetIndent(0);
      }

      public int GetIndent() => this.indent;
      public void SetIndent(int value) => this.indent = value;
      #endregion
    }

    private class TagState {
      private bool hasContent;
      /// <summary>
      /// Null until decided; only set when attributes are laid out on separate lines.
      /// </summary>
      private bool? wrapAttribute;
      private string tagName;

      public bool HasContent() => this.hasContent;
      public void SetHasContent(bool value) => this.hasContent = value;

      public bool? GetWrapAttribute() => this.wrapAttribute;
      public void SetWrapAttribute(bool? value) => this.wrapAttribute = value;

      public string GetTagName() => this.tagName;
      public void SetTagName(string value) => this.tagName = value;
    }
  }
}
