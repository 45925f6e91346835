// Stand-in for the Quanenia framework's text snapshot (not served by NuGet): holds the text and the
// start offset of every line ("\r\n", "\n" and "\r" all end a line).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public class TextSnapshot : ITextSnapshot
    {
        private readonly string text;
        private readonly int[] lineStarts;

        public TextSnapshot(string text)
        {
            this.text = text ?? string.Empty;
            var starts = new List<int> { 0 };
            for (int i = 0; i < this.text.Length; i++)
            {
                char ch = this.text[i];
                if (ch == '\r' && i + 1 < this.text.Length && this.text[i + 1] == '\n')
                {
                    i++;
                    starts.Add(i + 1);
                }
                else if (ch == '\r' || ch == '\n')
                {
                    starts.Add(i + 1);
                }
            }
            this.lineStarts = starts.ToArray();
        }

        public string Text
        {
            get { return this.text; }
        }

        public int Length
        {
            get { return this.text.Length; }
        }

        public int LineCount
        {
            get { return this.lineStarts.Length; }
        }

        public int PositionToOffset(TextPosition position)
        {
            int line = Math.Max(0, Math.Min(position.Line, this.lineStarts.Length - 1));
            int lineStart = this.lineStarts[line];
            int lineEnd = line + 1 < this.lineStarts.Length ? this.lineStarts[line + 1] : this.text.Length;
            while (lineEnd > lineStart && (this.text[lineEnd - 1] == '\n' || this.text[lineEnd - 1] == '\r'))
            {
                lineEnd--;
            }
            return Math.Min(lineStart + Math.Max(0, position.Character), lineEnd);
        }

        public TextPosition OffsetToPosition(int offset)
        {
            offset = Math.Max(0, Math.Min(offset, this.text.Length));
            int line = Array.BinarySearch(this.lineStarts, offset);
            if (line < 0)
            {
                line = ~line - 1;
            }
            return new TextPosition(line, offset - this.lineStarts[line]);
        }

        public ITextBufferReader GetReader(int offset)
        {
            var reader = new TextBufferReader(this);
            reader.Offset = offset;
            return reader;
        }
    }
}
