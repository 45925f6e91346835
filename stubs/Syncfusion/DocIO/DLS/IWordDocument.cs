// Stand-in for Syncfusion DocIO's IWordDocument (not served by NuGet): only the members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public interface IWordDocument : IEntity
    {
        EntityCollection<WSection> Sections { get; }

        WSection LastSection { get; }

        IWSection AddSection();
    }
}
