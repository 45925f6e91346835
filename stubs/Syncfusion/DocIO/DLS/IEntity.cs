// Stand-in for Syncfusion DocIO's IEntity (not served by NuGet): only the members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public interface IEntity
    {
        EntityType EntityType { get; }

        Entity Owner { get; }
    }
}
