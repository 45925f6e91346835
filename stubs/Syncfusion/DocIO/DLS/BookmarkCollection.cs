// Stand-in for Syncfusion DocIO's BookmarkCollection (not served by NuGet): the bookmarks of a
// document in document order, found by walking its tree.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.DocIO.DLS
{
    public class BookmarkCollection : IEnumerable<Bookmark>
    {
        private readonly List<Bookmark> items;

        internal BookmarkCollection(WordDocument document)
        {
            var starts = new List<BookmarkStart>();
            var ends = new List<BookmarkEnd>();
            foreach (Entity e in Walk(document))
            {
                if (e is BookmarkStart s)
                {
                    starts.Add(s);
                }
                else if (e is BookmarkEnd en)
                {
                    ends.Add(en);
                }
            }
            items = starts.Select(s => new Bookmark(s, ends.FirstOrDefault(x => x.Name == s.Name))).ToList();
        }

        public int Count => items.Count;

        public Bookmark this[int index] => items[index];

        public Bookmark this[string name] => FindByName(name);

        public Bookmark FindByName(string name)
        {
            return items.FirstOrDefault(b => string.Equals(b.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<Bookmark> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal static IEnumerable<Entity> Walk(Entity root)
        {
            yield return root;
            EntityCollection children = EntityCollection.ChildrenOf(root);
            if (children != null)
            {
                foreach (Entity child in children.ToList())
                {
                    foreach (Entity e in Walk(child))
                    {
                        yield return e;
                    }
                }
            }
        }
    }
}
