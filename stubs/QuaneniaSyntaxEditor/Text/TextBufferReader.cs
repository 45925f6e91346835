// Stand-in for the Quanenia framework's text buffer reader (not served by NuGet): reads the characters of
// a snapshot; Peek and Read give '\0' at the end.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public class TextBufferReader : ITextBufferReader
    {
        private readonly ITextSnapshot snapshot;
        private readonly Stack<int> saved = new Stack<int>();
        private int offset;

        public TextBufferReader(ITextSnapshot snapshot)
        {
            if (snapshot == null)
            {
                throw new ArgumentNullException("snapshot");
            }
            this.snapshot = snapshot;
        }

        public ITextSnapshot Snapshot
        {
            get { return this.snapshot; }
        }

        public int Offset
        {
            get { return this.offset; }
            set { this.offset = Math.Max(0, Math.Min(value, this.snapshot.Length)); }
        }

        public TextPosition Position
        {
            get { return this.snapshot.OffsetToPosition(this.offset); }
        }

        /// <summary>The reader covers the whole snapshot, so its positions need no shifting.</summary>
        public TextPosition PositionDelta
        {
            get { return TextPosition.Zero; }
        }

        public bool IsAtEnd
        {
            get { return this.offset >= this.snapshot.Length; }
        }

        public char Peek()
        {
            return this.IsAtEnd ? '\0' : this.snapshot.Text[this.offset];
        }

        public char Read()
        {
            if (this.IsAtEnd)
            {
                return '\0';
            }
            return this.snapshot.Text[this.offset++];
        }

        public void Push()
        {
            this.saved.Push(this.offset);
        }

        public void Pop()
        {
            this.offset = this.saved.Pop();
        }

        public string GetSubstring(int offset, int length)
        {
            string text = this.snapshot.Text;
            int start = Math.Max(0, Math.Min(offset, text.Length));
            return text.Substring(start, Math.Max(0, Math.Min(length, text.Length - start)));
        }
    }
}
