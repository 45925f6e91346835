// Stand-in for General SQL Parser's TParseTreeNodeList (gudusoft, not served by NuGet): only the
// members this product calls.
using System.Collections;
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// A list of parse tree nodes of one kind.
    /// </summary>
    public class TParseTreeNodeList<T> : TParseTreeNode, IEnumerable<T> where T : TParseTreeNode
    {
        internal readonly List<T> Elements = new List<T>();

        internal TParseTreeNodeList()
        {
        }

        public int Count => Elements.Count;

        public T this[int index] => Elements[index];

        public int size()
        {
            return Elements.Count;
        }

        public T get(int index)
        {
            return Elements[index];
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            return Elements;
        }

        internal void Add(T element)
        {
            if (element != null)
            {
                Elements.Add(element);
            }
        }
    }
}
