using System;
using System.Drawing;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// How a presentation object is rendered at the moment: for the browser (HTML) or for an
    /// export (picture, metafile, PDF, injected into a publication...), in which text format,
    /// whether its legend is drawn outside the graphic, and the size an export asks it to fit.
    /// Each presentation object owns one instance; publishing changes it and restores a copy
    /// taken with GetCopy afterwards.
    /// </summary>
    public class PORenderSettings
    {
        /// <summary>What the object is rendered for; Html (the browser) by default.</summary>
        public AlfaExportType ExportType { get; set; } = AlfaExportType.Html;

        /// <summary>The text format of data set renderings; Html by default.</summary>
        public AlfaRenderFormat RenderFormat { get; set; } = AlfaRenderFormat.Html;

        /// <summary>
        /// Whether the legend is rendered apart from the graphic (as HTML beside it). Exports
        /// that produce a single image clear it, so the legend is drawn into the image.
        /// </summary>
        public bool ExternalLegend { get; set; } = true;

        /// <summary>
        /// Whether the graphic is scaled to fit Size (e.g. the printable area of a PDF page).
        /// </summary>
        public bool FitToRenderingSize { get; set; }

        /// <summary>The rendering size in pixels; empty when the object uses its own size.</summary>
        public Size Size { get; set; } = Size.Empty;

        private System.Drawing.Imaging.ImageFormat imageFormat;

        /// <summary>
        /// The format of the image a graphic is rendered to: the one set (a publication asks for
        /// PNG), else EMF for metafile exports and PNG otherwise.
        /// </summary>
        public System.Drawing.Imaging.ImageFormat ImageFormat
        {
            get
            {
                if (imageFormat != null)
                    return imageFormat;
                return ExportType == AlfaExportType.Metafile ? System.Drawing.Imaging.ImageFormat.Emf : System.Drawing.Imaging.ImageFormat.Png;
            }
            set { imageFormat = value; }
        }

        /// <summary>The file extension of ImageFormat: "emf", "png" ... (lower case).</summary>
        public string ImageFileExtension
        {
            get { return ImageFormat.ToString().ToLowerInvariant(); }
        }

        /// <summary>Where the legend of a graphic is placed; right of it by default.</summary>
        public LegendPosition LegendPosition { get; set; } = LegendPosition.Right;

        /// <summary>
        /// A separate copy of these settings, used to save and later restore the state.
        /// </summary>
        public PORenderSettings GetCopy()
        {
            return (PORenderSettings)MemberwiseClone();
        }

        /// <summary>
        /// The largest size with the proportions of aWidth x aHeight that fits into Size. When
        /// Size or the given size is empty, the given size is returned unchanged.
        /// </summary>
        public Size GetFittedSize(int aWidth, int aHeight)
        {
            if (aWidth <= 0 || aHeight <= 0 || Size.Width <= 0 || Size.Height <= 0)
                return new Size(aWidth, aHeight);

            double scale = Math.Min((double)Size.Width / aWidth, (double)Size.Height / aHeight);
            int width = Math.Max(1, (int)Math.Floor(aWidth * scale));
            int height = Math.Max(1, (int)Math.Floor(aHeight * scale));
            return new Size(width, height);
        }
    }
}
