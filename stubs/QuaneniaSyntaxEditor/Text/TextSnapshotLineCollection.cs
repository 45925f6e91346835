// Stand-in for the Quanenia framework's snapshot lines (not served by NuGet): lines are made from the
// line starts the snapshot computed; IndentAmount counts a tab as the document's TabSize (4 without one).
using System.Collections;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    internal sealed class TextSnapshotLineCollection : ITextSnapshotLineCollection
    {
        private readonly ITextSnapshot snapshot;
        private readonly int[] lineStarts;

        internal TextSnapshotLineCollection(ITextSnapshot snapshot, int[] lineStarts)
        {
            this.snapshot = snapshot;
            this.lineStarts = lineStarts;
        }

        public int Count
        {
            get { return this.lineStarts.Length; }
        }

        public ITextSnapshotLine this[int index]
        {
            get
            {
                int start = this.lineStarts[index];
                int end = index + 1 < this.lineStarts.Length ? this.lineStarts[index + 1] : this.snapshot.Length;
                string text = this.snapshot.Text;
                while (end > start && (text[end - 1] == '\n' || text[end - 1] == '\r'))
                {
                    end--;
                }
                return new Line(this.snapshot, index, start, end);
            }
        }

        public IEnumerator<ITextSnapshotLine> GetEnumerator()
        {
            for (int i = 0; i < this.lineStarts.Length; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private sealed class Line : ITextSnapshotLine
        {
            private readonly ITextSnapshot snapshot;
            private readonly int index;
            private readonly int start;
            private readonly int end;

            internal Line(ITextSnapshot snapshot, int index, int start, int end)
            {
                this.snapshot = snapshot;
                this.index = index;
                this.start = start;
                this.end = end;
            }

            public ITextSnapshot Snapshot
            {
                get { return this.snapshot; }
            }

            public int Index
            {
                get { return this.index; }
            }

            public int StartOffset
            {
                get { return this.start; }
            }

            public int EndOffset
            {
                get { return this.end; }
            }

            public int Length
            {
                get { return this.end - this.start; }
            }

            public string Text
            {
                get { return this.snapshot.Text.Substring(this.start, this.end - this.start); }
            }

            public int FirstNonWhitespaceCharacterOffset
            {
                get
                {
                    int offset = this.start;
                    while (offset < this.end && char.IsWhiteSpace(this.snapshot.Text[offset]))
                    {
                        offset++;
                    }
                    return offset;
                }
            }

            public int IndentAmount
            {
                get
                {
                    var document = this.snapshot.Document as ICodeDocument;
                    int tabSize = document != null && document.TabSize > 0 ? document.TabSize : 4;
                    int amount = 0;
                    for (int offset = this.start; offset < this.end; offset++)
                    {
                        char ch = this.snapshot.Text[offset];
                        if (ch == '\t')
                        {
                            amount += tabSize - (amount % tabSize);
                        }
                        else if (ch == ' ')
                        {
                            amount++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    return amount;
                }
            }
        }
    }
}
