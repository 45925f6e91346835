// Stand-in for the Quanenia framework's TextSnapshotOffset (not served by NuGet): an offset within one
// snapshot; an offset without a snapshot is "deleted".
using System;

namespace QuaneniaSoftware.Text
{
    public struct TextSnapshotOffset : IEquatable<TextSnapshotOffset>
    {
        private readonly ITextSnapshot snapshot;
        private readonly int offset;

        public TextSnapshotOffset(ITextSnapshot snapshot, int offset)
        {
            if (snapshot == null)
            {
                throw new ArgumentNullException("snapshot");
            }
            this.snapshot = snapshot;
            this.offset = offset;
        }

        public static TextSnapshotOffset Deleted
        {
            get { return default(TextSnapshotOffset); }
        }

        public ITextSnapshot Snapshot
        {
            get { return this.snapshot; }
        }

        public int Offset
        {
            get { return this.offset; }
        }

        public bool IsDeleted
        {
            get { return this.snapshot == null; }
        }

        public TextPosition Position
        {
            get { return this.snapshot.OffsetToPosition(this.offset); }
        }

        public ITextSnapshotLine Line
        {
            get { return this.snapshot.Lines[this.Position.Line]; }
        }

        public char Character
        {
            get { return this.offset >= 0 && this.offset < this.snapshot.Length ? this.snapshot[this.offset] : '\0'; }
        }

        /// <summary>
        /// Moves the offset to another snapshot of the same document. Snapshots keep no change history
        /// here, so the offset is kept and clamped to the target snapshot's length, as TextSnapshotRange does.
        /// </summary>
        public TextSnapshotOffset TranslateTo(ITextSnapshot targetSnapshot, TextOffsetTrackingMode trackingMode)
        {
            if (this.snapshot == null || targetSnapshot == null)
            {
                return Deleted;
            }
            if (targetSnapshot == this.snapshot)
            {
                return this;
            }
            return new TextSnapshotOffset(targetSnapshot, Math.Max(0, Math.Min(this.offset, targetSnapshot.Length)));
        }

        public bool Equals(TextSnapshotOffset other)
        {
            return this.snapshot == other.snapshot && this.offset == other.offset;
        }

        public override bool Equals(object obj)
        {
            return obj is TextSnapshotOffset && this.Equals((TextSnapshotOffset)obj);
        }

        public override int GetHashCode()
        {
            return this.offset;
        }

        public override string ToString()
        {
            return this.offset.ToString();
        }
    }
}
