// Stand-in for the Quanenia framework's MergableTokenReader (not served by NuGet): reads tokens from an
// IMergableLexer; look-ahead tokens are read ahead and kept until the parser advances to them.
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Text.Lexing;

namespace QuaneniaSoftware.Text.Parsing.LLParser.Implementation
{
    public class MergableTokenReader : ITokenReader
    {
        private readonly ITextBufferReader reader;
        private readonly IMergableLexer rootLexer;
        private readonly List<IToken> lookAhead = new List<IToken>();
        private IToken token;

        public MergableTokenReader(ITextBufferReader reader, IMergableLexer rootLexer)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            this.reader = reader;
            this.rootLexer = rootLexer;
        }

        public IToken Token
        {
            get { return this.token; }
        }

        public IToken LookAheadToken
        {
            get { return this.GetLookAheadToken(1); }
        }

        /// <summary>Gets whether the lexer has read all of the text (tokens may still wait in the look-ahead).</summary>
        public bool IsAtEnd
        {
            get { return this.reader.IsAtEnd; }
        }

        public int Offset
        {
            get { return this.token != null ? this.token.EndOffset : 0; }
        }

        public IToken GetLookAheadToken(int count)
        {
            while (this.lookAhead.Count < count)
            {
                IToken next = this.reader.IsAtEnd ? null : this.GetNextToken();
                if (next == null)
                {
                    return null;
                }
                this.lookAhead.Add(next);
            }
            return count > 0 ? this.lookAhead[count - 1] : this.token;
        }

        public string GetTokenText(IToken token)
        {
            return token != null ? this.reader.GetSubstring(token.StartOffset, token.Length) : null;
        }

        public TextPosition OffsetToPosition(int offset)
        {
            return this.reader.Snapshot.OffsetToPosition(offset);
        }

        public bool Advance()
        {
            IToken next = this.LookAheadToken;
            if (next == null)
            {
                return false;
            }
            this.lookAhead.RemoveAt(0);
            this.token = next;
            return true;
        }

        /// <summary>Advances until the look-ahead token has one of the ids; false when the text ends first.</summary>
        public bool AdvanceTo(params int[] tokenIds)
        {
            while (true)
            {
                IToken next = this.LookAheadToken;
                if (next == null)
                {
                    return false;
                }
                if (tokenIds != null && tokenIds.Contains(next.Id))
                {
                    return true;
                }
                this.Advance();
            }
        }

        /// <summary>Reads the next token from the text; null when the lexer has no more.</summary>
        protected virtual IToken GetNextToken()
        {
            if (this.rootLexer == null || this.reader.IsAtEnd)
            {
                return null;
            }
            int before = this.reader.Offset;
            IToken next = this.rootLexer.GetNextToken(this.reader);
            if (next != null && this.reader.Offset <= before)
            {
                // A lexer that does not move would loop for ever.
                this.reader.Offset = this.reader.Snapshot.Length;
            }
            return next;
        }
    }
}
