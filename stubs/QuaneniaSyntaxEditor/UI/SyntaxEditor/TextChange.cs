// Stand-in for the Quanenia framework's text change (not served by NuGet): a change the SyntaxEditor
// made (one replacement, already applied), or one a document created, whose InsertText/ReplaceText
// calls collect operations on its snapshot until Apply makes them the document's new text.
using System;
using System.Collections.Generic;
using System.Text;
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    internal sealed class TextChange : ITextChange
    {
        private readonly List<TextChangeRangedOperation> operations = new List<TextChangeRangedOperation>();
        private readonly ITextSnapshot snapshot;
        private readonly CodeDocument document;
        private readonly TextChangeOptions options;
        private bool applied;

        internal TextChange(ITextSnapshot oldSnapshot, object source, int offset, string deletedText, string insertedText, TextChangeTypes type, bool isUndo, bool isRedo)
        {
            this.snapshot = oldSnapshot;
            this.Source = source;
            this.Type = type;
            this.IsUndo = isUndo;
            this.IsRedo = isRedo;
            this.operations.Add(new TextChangeRangedOperation(oldSnapshot, offset, deletedText, insertedText));
            this.applied = true;
        }

        internal TextChange(CodeDocument document, TextChangeTypes type, ITextChangeOptions options)
        {
            this.document = document;
            this.snapshot = document.CurrentSnapshot;
            this.Type = type;
            this.options = options as TextChangeOptions;
        }

        public object Source { get; private set; }

        /// <summary>Gets the start of the first operation.</summary>
        public int Offset
        {
            get { return this.operations.Count > 0 ? this.operations[0].StartOffset : 0; }
        }

        public string DeletedText
        {
            get { return this.operations.Count == 1 ? this.operations[0].DeletedText : string.Concat(this.operations.ConvertAll(o => o.DeletedText)); }
        }

        public string InsertedText
        {
            get { return this.operations.Count == 1 ? this.operations[0].InsertedText : string.Concat(this.operations.ConvertAll(o => o.InsertedText)); }
        }

        public TextChangeTypes Type { get; private set; }

        public bool IsUndo { get; private set; }

        public bool IsRedo { get; private set; }

        public IReadOnlyList<ITextChangeRangedOperation> Operations
        {
            get { return this.operations; }
        }

        public void InsertText(int offset, string text)
        {
            this.ReplaceText(new TextRange(offset, offset), text);
        }

        public void ReplaceText(TextRange textRange, string text)
        {
            if (this.applied)
            {
                throw new InvalidOperationException("The text change has already been applied.");
            }
            TextRange range = textRange.NormalizedTextRange;
            this.operations.Add(new TextChangeRangedOperation(this.snapshot, range.StartOffset, this.snapshot.GetSubstring(range), text));
        }

        /// <summary>Makes the collected operations one new snapshot of the document.</summary>
        public void Apply()
        {
            if (this.applied)
            {
                throw new InvalidOperationException("The text change has already been applied.");
            }
            this.applied = true;
            if (this.operations.Count == 0)
            {
                return;
            }
            if (this.document.CurrentSnapshot != this.snapshot)
            {
                throw new InvalidOperationException("The document has changed since the text change was created.");
            }
            bool sequential = (this.options != null) && (this.options.OffsetDelta == TextChangeOffsetDelta.SequentialOnly);
            var text = new StringBuilder(this.snapshot.Text);
            for (int i = 0; i < this.operations.Count; i++)
            {
                TextChangeRangedOperation operation = this.operations[i];
                int start = operation.StartOffset;
                if (sequential)
                {
                    // Earlier operations at or before this one have moved its offset by their length change.
                    for (int j = 0; j < i; j++)
                    {
                        if (this.operations[j].StartOffset <= operation.StartOffset)
                        {
                            start += this.operations[j].InsertedText.Length - this.operations[j].DeletedText.Length;
                        }
                    }
                }
                start = Math.Max(0, Math.Min(start, text.Length));
                int length = Math.Min(operation.DeletedText.Length, text.Length - start);
                text.Remove(start, length);
                text.Insert(start, operation.InsertedText);
            }
            this.document.ApplyText(text.ToString(), (this.options != null) && this.options.RetainSelection);
        }
    }
}
