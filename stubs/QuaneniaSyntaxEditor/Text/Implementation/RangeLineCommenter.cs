// Stand-in for the Quanenia framework's RangeLineCommenter (not served by NuGet): comments ranges by
// wrapping them in a start and an end delimiter; the new text goes to the snapshot's CodeDocument.
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Text.Implementation
{
    public class RangeLineCommenter
    {
        public string StartDelimiter { get; set; }

        public string EndDelimiter { get; set; }

        public virtual void Comment(ITextSnapshot snapshot, ITextPositionRangeCollection positionRanges, ITextChangeOptions options)
        {
            if (snapshot == null || positionRanges == null || string.IsNullOrEmpty(this.StartDelimiter))
            {
                return;
            }
            var ranges = new List<TextRange>();
            foreach (TextPositionRange positionRange in positionRanges)
            {
                var range = new TextRange(snapshot.PositionToOffset(positionRange.StartPosition), snapshot.PositionToOffset(positionRange.EndPosition)).NormalizedTextRange;
                if (!range.IsZeroLength && !this.FindCommentTextRange(new TextSnapshotRange(snapshot, range)).HasValue)
                {
                    ranges.Add(range);
                }
            }
            string text = snapshot.Text;
            foreach (TextRange range in ranges.OrderByDescending(r => r.StartOffset))
            {
                text = text.Insert(range.EndOffset, this.EndDelimiter ?? string.Empty).Insert(range.StartOffset, this.StartDelimiter);
            }
            this.ApplyText(snapshot, text);
        }

        public virtual void Uncomment(ITextSnapshot snapshot, ITextPositionRangeCollection positionRanges, ITextChangeOptions options)
        {
            if (snapshot == null || positionRanges == null)
            {
                return;
            }
            var ranges = new List<TextRange>();
            foreach (TextPositionRange positionRange in positionRanges)
            {
                var range = new TextRange(snapshot.PositionToOffset(positionRange.StartPosition), snapshot.PositionToOffset(positionRange.EndPosition)).NormalizedTextRange;
                TextRange? comment = this.FindCommentTextRange(new TextSnapshotRange(snapshot, range));
                if (comment.HasValue && !ranges.Contains(comment.Value))
                {
                    ranges.Add(comment.Value);
                }
            }
            string text = snapshot.Text;
            int endLength = (this.EndDelimiter ?? string.Empty).Length;
            foreach (TextRange range in ranges.OrderByDescending(r => r.StartOffset))
            {
                text = text.Remove(range.EndOffset - endLength, endLength).Remove(range.StartOffset, this.StartDelimiter.Length);
            }
            this.ApplyText(snapshot, text);
        }

        /// <summary>Returns the range of the comment (delimiters included) that holds the range, or null.</summary>
        protected virtual TextRange? FindCommentTextRange(TextSnapshotRange snapshotRange)
        {
            if (snapshotRange.IsDeleted || string.IsNullOrEmpty(this.StartDelimiter) || string.IsNullOrEmpty(this.EndDelimiter))
            {
                return null;
            }
            string text = snapshotRange.Snapshot.Text;
            TextRange range = snapshotRange.TextRange.NormalizedTextRange;
            int searchFrom = Math.Min(text.Length, range.StartOffset + this.StartDelimiter.Length - 1);
            int start = searchFrom >= 0 && text.Length > 0 ? text.LastIndexOf(this.StartDelimiter, Math.Min(searchFrom, text.Length - 1), StringComparison.Ordinal) : -1;
            if (start < 0)
            {
                return null;
            }
            int closeBefore = text.IndexOf(this.EndDelimiter, start + this.StartDelimiter.Length, StringComparison.Ordinal);
            if (closeBefore < 0 || closeBefore + this.EndDelimiter.Length < range.EndOffset)
            {
                return null;
            }
            return new TextRange(start, closeBefore + this.EndDelimiter.Length);
        }

        private void ApplyText(ITextSnapshot snapshot, string text)
        {
            var document = snapshot.Document as CodeDocument;
            if (document == null)
            {
                throw new InvalidOperationException("The snapshot does not belong to a CodeDocument.");
            }
            if (text != snapshot.Text)
            {
                document.SetText(text);
            }
        }
    }
}
