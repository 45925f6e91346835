// Stand-in for Syncfusion DocIO's IWPicture (not served by NuGet): only the members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public interface IWPicture : IEntity
    {
        /// <summary>Shown width in points.</summary>
        float Width { get; set; }

        /// <summary>Shown height in points.</summary>
        float Height { get; set; }

        /// <summary>Shown width in percent of the image's own width.</summary>
        float WidthScale { get; set; }

        /// <summary>Shown height in percent of the image's own height.</summary>
        float HeightScale { get; set; }

        WParagraph OwnerParagraph { get; }
    }
}
