// Stand-in for General SQL Parser's TSourceTokenList (gudusoft, not served by NuGet): only the members this product calls.
using System.Collections;
using System.Collections.Generic;

namespace gudusoft.gsqlparser
{
    /// <summary>
    /// The tokens of a SQL text in order, with a cursor for hasNext/next.
    /// </summary>
    public class TSourceTokenList : IEnumerable<TSourceToken>
    {
        private readonly List<TSourceToken> tokens;
        private int cursor;

        internal TSourceTokenList(List<TSourceToken> tokens)
        {
            this.tokens = tokens;
        }

        public int Count => tokens.Count;

        public TSourceToken this[int index] => tokens[index];

        public int size()
        {
            return tokens.Count;
        }

        public TSourceToken get(int index)
        {
            return tokens[index];
        }

        public bool hasNext()
        {
            return cursor < tokens.Count;
        }

        /// <summary>
        /// Returns the token at the cursor and moves the cursor on.
        /// </summary>
        public TSourceToken next()
        {
            return tokens[cursor++];
        }

        public IEnumerator<TSourceToken> GetEnumerator()
        {
            return tokens.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal List<TSourceToken> Items => tokens;
    }
}
