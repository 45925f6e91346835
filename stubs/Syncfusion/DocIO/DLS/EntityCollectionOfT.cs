// Stand-in for Syncfusion DocIO's typed collections (WSectionCollection, WParagraphCollection,
// WTableCollection, ParagraphItemCollection, WRowCollection, WCellCollection; not served by NuGet):
// a typed view on the children of one node.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.DocIO.DLS
{
    public class EntityCollection<T> : IEnumerable<T> where T : Entity
    {
        private readonly EntityCollection inner;

        internal EntityCollection(EntityCollection inner)
        {
            this.inner = inner;
        }

        private List<T> Items => inner.OfType<T>().ToList();

        public int Count => inner.Count(e => e is T);

        public T this[int index] => Items[index];

        public T FirstItem => Items.FirstOrDefault();

        public T LastItem => Items.LastOrDefault();

        public int Add(IEntity entity)
        {
            inner.Add(entity);
            return Count - 1;
        }

        /// <summary>Inserts before the item now at the index of this view, or at the end.</summary>
        public void Insert(int index, IEntity entity)
        {
            List<T> items = Items;
            if (index < items.Count)
            {
                inner.Insert(inner.IndexOf(items[index]), entity);
            }
            else
            {
                inner.Add(entity);
            }
        }

        public void Remove(IEntity entity)
        {
            inner.Remove(entity);
        }

        public void RemoveAt(int index)
        {
            inner.Remove(this[index]);
        }

        public int IndexOf(IEntity entity)
        {
            return Items.IndexOf(entity as T);
        }

        public void Clear()
        {
            foreach (T item in Items)
            {
                inner.Remove(item);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
