// Stand-in for General SQL Parser's TStatementList (gudusoft, not served by NuGet): only the
// members this product calls.
using System.Collections;
using gudusoft.gsqlparser.nodes;

namespace gudusoft.gsqlparser
{
    /// <summary>
    /// A list of statements. Besides indexing and foreach, it has a cursor of its own that
    /// MoveNext and Current step through once.
    /// </summary>
    public class TStatementList : TParseTreeNodeList<TCustomSqlStatement>, IEnumerator
    {
        private int cursor = -1;

        internal TStatementList()
        {
        }

        public TCustomSqlStatement Current => cursor >= 0 && cursor < Count ? this[cursor] : null;

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            if (cursor < Count)
            {
                cursor++;
            }
            return cursor < Count;
        }

        public void Reset()
        {
            cursor = -1;
        }
    }
}
