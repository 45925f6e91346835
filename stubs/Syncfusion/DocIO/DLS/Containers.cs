// Helper of the DocIO stand-in (not a Syncfusion type): deep-copies the children of a node.
namespace Syncfusion.DocIO.DLS
{
    internal static class Containers
    {
        internal static EntityCollection CloneChildren(EntityCollection source, Entity newOwner)
        {
            var copy = new EntityCollection(newOwner);
            foreach (Entity child in source)
            {
                copy.Add(child.Clone());
            }
            return copy;
        }
    }
}
