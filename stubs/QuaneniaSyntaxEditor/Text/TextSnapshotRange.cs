// Stand-in for the Quanenia framework's TextSnapshotRange (not served by NuGet): a text range within one
// snapshot; a range without a snapshot is "deleted".
using System;

namespace QuaneniaSoftware.Text
{
    /// <summary>
    /// A range tied to one snapshot, whose default value has no snapshot and stands for the deleted
    /// range; offset members read only the TextRange, while line, position and snapshot-offset
    /// members need the snapshot and so fail on a deleted range, except Text, which gives null.
    /// </summary>
    public struct TextSnapshotRange : IEquatable<TextSnapshotRange>
    {
        private readonly ITextSnapshot snapshot;
        private readonly TextRange textRange;

        public TextSnapshotRange(ITextSnapshot snapshot, int offset)
            : this(snapshot, new TextRange(offset))
        {
        }

        public TextSnapshotRange(ITextSnapshot snapshot, int startOffset, int endOffset)
            : this(snapshot, new TextRange(startOffset, endOffset))
        {
        }

        public TextSnapshotRange(ITextSnapshot snapshot, TextRange textRange)
        {
            if (snapshot == null)
            {
                throw new ArgumentNullException("snapshot");
            }
            this.snapshot = snapshot;
            this.textRange = textRange;
        }

        public static TextSnapshotRange Deleted
        {
            get { return default(TextSnapshotRange); }
        }

        public ITextSnapshot Snapshot
        {
            get { return this.snapshot; }
        }

        public TextRange TextRange
        {
            get { return this.textRange; }
        }

        public bool IsDeleted
        {
            get { return this.snapshot == null; }
        }

        public int StartOffset
        {
            get { return this.textRange.StartOffset; }
        }

        public int EndOffset
        {
            get { return this.textRange.EndOffset; }
        }

        public int Length
        {
            get { return this.textRange.Length; }
        }

        public bool IsZeroLength
        {
            get { return this.textRange.IsZeroLength; }
        }

        public TextSnapshotOffset StartSnapshotOffset
        {
            get { return new TextSnapshotOffset(this.snapshot, this.textRange.StartOffset); }
        }

        public TextSnapshotOffset EndSnapshotOffset
        {
            get { return new TextSnapshotOffset(this.snapshot, this.textRange.EndOffset); }
        }

        public ITextSnapshotLine StartLine
        {
            get { return this.snapshot.Lines[this.snapshot.OffsetToPosition(this.textRange.FirstOffset).Line]; }
        }

        public ITextSnapshotLine EndLine
        {
            get { return this.snapshot.Lines[this.snapshot.OffsetToPosition(this.textRange.LastOffset).Line]; }
        }

        public TextPositionRange PositionRange
        {
            get { return new TextPositionRange(this.snapshot.OffsetToPosition(this.StartOffset), this.snapshot.OffsetToPosition(this.EndOffset)); }
        }

        public string Text
        {
            get { return this.snapshot != null ? this.snapshot.GetSubstring(this.textRange) : null; }
        }

        /// <summary>
        /// Moves the range to another snapshot of the same document. Snapshots keep no change history
        /// here, so the offsets are kept and clamped to the target snapshot's length.
        /// </summary>
        public TextSnapshotRange TranslateTo(ITextSnapshot targetSnapshot, TextRangeTrackingModes trackingModes)
        {
            if (this.snapshot == null || targetSnapshot == null)
            {
                return Deleted;
            }
            if (targetSnapshot == this.snapshot)
            {
                return this;
            }
            int start = Math.Min(this.textRange.StartOffset, targetSnapshot.Length);
            int end = Math.Min(this.textRange.EndOffset, targetSnapshot.Length);
            // Of the tracking modes only DeleteWhenZeroLength is read here: for example, 5..9
            // moved to a snapshot of length 4 clamps to 4..4 and becomes Deleted, while a range
            // that was already empty stays.
            if (start == end && (trackingModes & TextRangeTrackingModes.DeleteWhenZeroLength) != 0 && !this.textRange.IsZeroLength)
            {
                return Deleted;
            }
            return new TextSnapshotRange(targetSnapshot, start, end);
        }

        public static explicit operator TextRange(TextSnapshotRange snapshotRange)
        {
            return snapshotRange.textRange;
        }

        public bool Equals(TextSnapshotRange other)
        {
            return this.snapshot == other.snapshot && this.textRange == other.textRange;
        }

        public override bool Equals(object obj)
        {
            return obj is TextSnapshotRange && this.Equals((TextSnapshotRange)obj);
        }

        public override int GetHashCode()
        {
            return this.textRange.GetHashCode();
        }

        public override string ToString()
        {
            return this.textRange.ToString();
        }
    }
}
