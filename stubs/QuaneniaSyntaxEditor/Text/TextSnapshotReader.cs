// Stand-in for the Quanenia framework's snapshot reader (not served by NuGet): the tokens come from the
// IMergableLexer service of the document's language; without one the reader sees no tokens.
using System.Collections.Generic;
using QuaneniaSoftware.Text.Lexing;

namespace QuaneniaSoftware.Text
{
    /// <summary>
    /// Lexes the whole snapshot once, when the reader is built, with the language's IMergableLexer,
    /// then moves an offset over that token list. The token under the offset is found by binary
    /// search, so an offset in a gap between tokens, or past the last token, has no current token.
    /// The Go methods change the offset without clamping, and the ...WithId searches restore it
    /// when they find no match.
    /// </summary>
    public class TextSnapshotReader : ITextSnapshotReader
    {
        private readonly ITextSnapshot snapshot;
        private readonly List<IToken> tokens;
        private int offset;
        /// <summary>
        /// These options are stored, but no member of this reader reads them.
        /// </summary>
        private readonly ITextSnapshotReaderOptions options = new TextSnapshotReaderOptions();

        public TextSnapshotReader(ITextSnapshot snapshot, int offset)
        {
            this.snapshot = snapshot;
            var document = snapshot.Document as ICodeDocument;
            IMergableLexer lexer = document != null && document.Language != null ? document.Language.GetService<IMergableLexer>() : null;
            this.tokens = TokenList.Read(snapshot, lexer);
            this.Offset = offset;
        }

        public ITextSnapshot Snapshot
        {
            get { return this.snapshot; }
        }

        public ITextBufferReader BufferReader
        {
            get
            {
                ITextBufferReader reader = this.snapshot.GetMergedBufferReader();
                reader.Offset = this.offset;
                return reader;
            }
        }

        public int Offset
        {
            get { return this.offset; }
            set { this.offset = System.Math.Max(0, System.Math.Min(value, this.snapshot.Length)); }
        }

        public IToken Token
        {
            get
            {
                int index = this.TokenIndexAt(this.offset);
                return index >= 0 ? this.tokens[index] : null;
            }
        }

        public ITextSnapshotLine SnapshotLine
        {
            get { return this.snapshot.Lines[this.snapshot.OffsetToPosition(this.offset).Line]; }
        }

        public bool IsAtSnapshotStart
        {
            get { return this.offset <= 0; }
        }

        public bool IsAtSnapshotEnd
        {
            get { return this.offset >= this.snapshot.Length; }
        }

        public bool IsAtTokenStart
        {
            get
            {
                IToken token = this.Token;
                return token != null && token.StartOffset == this.offset;
            }
        }

        /// <summary>Returns the token at the offset and moves to its end.</summary>
        public IToken ReadToken()
        {
            IToken token = this.Token;
            if (token != null)
            {
                this.Offset = token.EndOffset;
            }
            return token;
        }

        public bool GoToNextToken()
        {
            int index = this.TokenIndexAt(this.offset);
            if (index >= 0 && index + 1 < this.tokens.Count)
            {
                this.offset = this.tokens[index + 1].StartOffset;
                return true;
            }
            if (index < 0)
            {
                foreach (IToken token in this.tokens)
                {
                    if (token.StartOffset > this.offset)
                    {
                        this.offset = token.StartOffset;
                        return true;
                    }
                }
            }
            this.offset = this.snapshot.Length;
            return false;
        }

        public bool GoToPreviousToken()
        {
            for (int i = this.tokens.Count - 1; i >= 0; i--)
            {
                if (this.tokens[i].StartOffset < this.offset && (this.TokenIndexAt(this.offset) != i))
                {
                    this.offset = this.tokens[i].StartOffset;
                    return true;
                }
            }
            return false;
        }

        public bool GoToPreviousTokenWithId(int id)
        {
            int saved = this.offset;
            while (this.GoToPreviousToken())
            {
                if (this.Token != null && this.Token.Id == id)
                {
                    return true;
                }
            }
            this.offset = saved;
            return false;
        }

        public ITextSnapshotReaderOptions Options
        {
            get { return this.options; }
        }

        /// <summary>Gets the line and character of the offset.</summary>
        public TextPosition Position
        {
            get { return this.snapshot.OffsetToPosition(this.offset); }
        }

        /// <summary>Gets the text of the token at the offset (empty without one).</summary>
        public string TokenText
        {
            get
            {
                IToken token = this.Token;
                return token != null ? this.snapshot.GetSubstring(token.TextRange) : string.Empty;
            }
        }

        /// <summary>Moves to the start of the token before the current one and returns it, or null at the start.</summary>
        public IToken ReadTokenReverse()
        {
            return this.GoToPreviousToken() ? this.Token : null;
        }

        /// <summary>Moves back <paramref name="count"/> tokens; false when the start came first.</summary>
        public bool GoToPreviousToken(int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (!this.GoToPreviousToken())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Moves to the next token with one of the ids; when there is none the reader stays where it was.</summary>
        public bool GoToNextTokenWithId(params int[] ids)
        {
            int saved = this.offset;
            while (this.GoToNextToken())
            {
                if (this.Token != null && System.Array.IndexOf(ids, this.Token.Id) >= 0)
                {
                    return true;
                }
            }
            this.offset = saved;
            return false;
        }

        public bool GoToCurrentTokenStart()
        {
            IToken token = this.Token;
            if (token == null)
            {
                return false;
            }
            this.offset = token.StartOffset;
            return true;
        }

        /// <summary>
        /// The binary search needs the tokens sorted and not overlapping, with each end offset
        /// exclusive: for tokens 0..3 and 3..5, position 3 gives index 1 and position 5 gives -1.
        /// </summary>
        private int TokenIndexAt(int position)
        {
            int low = 0;
            int high = this.tokens.Count - 1;
            while (low <= high)
            {
                int mid = (low + high) / 2;
                IToken token = this.tokens[mid];
                if (position < token.StartOffset)
                {
                    high = mid - 1;
                }
                else if (position >= token.EndOffset)
                {
                    low = mid + 1;
                }
                else
                {
                    return mid;
                }
            }
            return -1;
        }
    }
}
