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
        private readonly ITextDocument document;
        private TextSnapshotLineCollection lines;

        public TextSnapshot(string text)
            : this(text, null)
        {
        }

        public TextSnapshot(string text, object document)
        {
            this.document = document as ITextDocument;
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

        public ITextDocument Document
        {
            get { return this.document; }
        }

        /// <summary>Gets the range of the whole snapshot.</summary>
        public TextSnapshotRange SnapshotRange
        {
            get { return new TextSnapshotRange(this, 0, this.text.Length); }
        }

        /// <summary>Returns the offsets in this snapshot of a range given by line and character.</summary>
        public TextRange PositionRangeToTextRange(TextPositionRange positionRange)
        {
            return new TextRange(this.PositionToOffset(positionRange.StartPosition), this.PositionToOffset(positionRange.EndPosition));
        }

        public ITextSnapshotLineCollection Lines
        {
            get
            {
                if (this.lines == null)
                {
                    this.lines = new TextSnapshotLineCollection(this, this.lineStarts);
                }
                return this.lines;
            }
        }

        public char this[int offset]
        {
            get { return this.text[offset]; }
        }

        public string GetSubstring(TextRange textRange)
        {
            TextRange range = textRange.NormalizedTextRange;
            int start = Math.Max(0, Math.Min(range.StartOffset, this.text.Length));
            int end = Math.Max(start, Math.Min(range.EndOffset, this.text.Length));
            return this.text.Substring(start, end - start);
        }

        /// <summary>Returns a character reader over this snapshot (no embedded buffers are kept).</summary>
        public ITextBufferReader GetMergedBufferReader()
        {
            return new TextBufferReader(this);
        }

        public ITextSnapshotReader GetReader(int offset)
        {
            return new TextSnapshotReader(this, offset);
        }
    }
}
