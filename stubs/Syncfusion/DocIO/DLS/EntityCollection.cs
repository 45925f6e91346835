// Stand-in for Syncfusion DocIO's EntityCollection (not served by NuGet): the children of one
// document node, kept in order; adding a child makes this collection's owner its owner.
using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.DocIO.DLS
{
    public class EntityCollection : IEnumerable<Entity>
    {
        private readonly List<Entity> items = new List<Entity>();

        internal EntityCollection(Entity owner)
        {
            OwnerEntity = owner;
        }

        internal Entity OwnerEntity { get; }

        public int Count => items.Count;

        public Entity this[int index] => items[index];

        public Entity FirstItem => items.Count > 0 ? items[0] : null;

        public Entity LastItem => items.Count > 0 ? items[items.Count - 1] : null;

        public int Add(IEntity entity)
        {
            Adopt((Entity)entity);
            items.Add((Entity)entity);
            return items.Count - 1;
        }

        public void Insert(int index, IEntity entity)
        {
            Adopt((Entity)entity);
            items.Insert(index, (Entity)entity);
        }

        public void Remove(IEntity entity)
        {
            if (items.Remove((Entity)entity))
            {
                ((Entity)entity).Owner = null;
            }
        }

        public void RemoveAt(int index)
        {
            items[index].Owner = null;
            items.RemoveAt(index);
        }

        public int IndexOf(IEntity entity)
        {
            return items.IndexOf((Entity)entity);
        }

        public void Clear()
        {
            foreach (Entity e in items)
            {
                e.Owner = null;
            }
            items.Clear();
        }

        public IEnumerator<Entity> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Adopt(Entity entity)
        {
            if (entity.Owner != null && entity.Owner != OwnerEntity)
            {
                EntityCollection old = ChildrenOf(entity.Owner);
                old?.items.Remove(entity);
            }
            entity.Owner = OwnerEntity;
            if (OwnerEntity != null && OwnerEntity.Document != null && entity.Document != OwnerEntity.Document)
            {
                entity.SetDocument(OwnerEntity.Document);
            }
        }

        internal static EntityCollection ChildrenOf(Entity e)
        {
            switch (e)
            {
                case WordDocument d: return d.ChildEntities;
                case WSection s: return s.ChildEntities;
                case WTextBody b: return b.ChildEntities;
                case WParagraph p: return p.ChildEntities;
                case WTable t: return t.ChildEntities;
                case WTableRow r: return r.ChildEntities;
                default: return null;
            }
        }

        internal List<Entity> Raw => items;
    }
}
