// Stand-in for the Quanenia framework's TextRange (not served by NuGet): a start and an end offset;
// the end may come before the start until the range is normalized.
using System;

namespace QuaneniaSoftware.Text
{
    public struct TextRange : IEquatable<TextRange>
    {
        private readonly int startOffset;
        private readonly int endOffset;

        public TextRange(int offset)
            : this(offset, offset)
        {
        }

        public TextRange(int startOffset, int endOffset)
        {
            this.startOffset = startOffset;
            this.endOffset = endOffset;
        }

        public int StartOffset
        {
            get { return this.startOffset; }
        }

        public int EndOffset
        {
            get { return this.endOffset; }
        }

        public int FirstOffset
        {
            get { return Math.Min(this.startOffset, this.endOffset); }
        }

        public int LastOffset
        {
            get { return Math.Max(this.startOffset, this.endOffset); }
        }

        public int Length
        {
            get { return Math.Abs(this.endOffset - this.startOffset); }
        }

        public bool IsZeroLength
        {
            get { return this.startOffset == this.endOffset; }
        }

        public bool IsNormalized
        {
            get { return this.startOffset <= this.endOffset; }
        }

        public TextRange NormalizedTextRange
        {
            get { return new TextRange(this.FirstOffset, this.LastOffset); }
        }

        public static TextRange FromSpan(int offset, int length)
        {
            return new TextRange(offset, offset + length);
        }

        public bool Contains(int offset)
        {
            return offset >= this.FirstOffset && offset < this.LastOffset;
        }

        public bool Contains(TextRange textRange)
        {
            return textRange.FirstOffset >= this.FirstOffset && textRange.LastOffset <= this.LastOffset;
        }

        public bool Contains(TextSnapshotRange snapshotRange)
        {
            return this.Contains(snapshotRange.TextRange);
        }

        public bool Equals(TextRange other)
        {
            return this.startOffset == other.startOffset && this.endOffset == other.endOffset;
        }

        public override bool Equals(object obj)
        {
            return obj is TextRange && this.Equals((TextRange)obj);
        }

        public override int GetHashCode()
        {
            return (this.startOffset * 397) ^ this.endOffset;
        }

        public static bool operator ==(TextRange left, TextRange right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TextRange left, TextRange right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return this.startOffset + "-" + this.endOffset;
        }
    }
}
