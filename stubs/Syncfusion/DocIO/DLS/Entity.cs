// Stand-in for Syncfusion DocIO's Entity (not served by NuGet): the base of every node of the
// in-memory document tree that the stand-in WordDocument builds; only the members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public abstract class Entity : IEntity
    {
        protected Entity(WordDocument document)
        {
            Document = document;
        }

        public abstract EntityType EntityType { get; }

        public Entity Owner { get; internal set; }

        public WordDocument Document { get; internal set; }

        /// <summary>A deep copy that belongs to no owner yet.</summary>
        public Entity Clone()
        {
            Entity copy = CloneImpl();
            copy.Owner = null;
            return copy;
        }

        protected virtual Entity CloneImpl()
        {
            return (Entity)MemberwiseClone();
        }

        internal virtual void SetDocument(WordDocument document)
        {
            Document = document;
        }
    }
}
