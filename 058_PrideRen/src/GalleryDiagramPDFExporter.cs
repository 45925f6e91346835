/*
 * Renders a gallery diagram into the Word document as page-sized images. The page's client area is
 * converted from low-resolution points to pixels and the diagram is sliced to that size. Each
 * slice image is then fitted into a new paragraph from the page factory.
 */
using System;
using System.Drawing;
using System.Linq;
using AlfaCore;
using ObdaLix;
using QuanoLix;
using MibeNor;
using yWorks.Algorithms;
using Syncfusion.DocIO.DLS;

namespace PrideRen
{
    public class GalleryDiagramPDFExporter : PDFExporBase
    {
        private AlfaGalleryDiagram _diagram => (_po as AlfaGalleryDiagram);
        public GalleryDiagramPDFExporter(AlfaGalleryDiagram aDiagram, string aTitle, string aSubTitle, AlfaViewSummaryItemArray aViewSummary) :
            base(aDiagram, aTitle, aSubTitle, aViewSummary)
        { }
        protected override float AddContent(Func<IWParagraph> aPageFactory, SizeF aClientSizeInLowResolutionPoints)
        {
            SizeF clientSizeInLowResolutionPoints = aClientSizeInLowResolutionPoints;
            Size aClientSize = new Size((int)UnitConversion.LowResPointsToPixels(clientSizeInLowResolutionPoints.Width), (int)UnitConversion.LowResPointsToPixels(clientSizeInLowResolutionPoints.Height));
            var result = _diagram.DiagramDef.Slice(_diagram, aClientSize, false);
            float res = 0;
            using (var imageEnumerator = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImages(_diagram, result.Slices).Select(t => t.Item3).GetEnumerator())
            {
                while (imageEnumerator.MoveNext())
                {
                    var paragraph = aPageFactory();
                    using (var image = imageEnumerator.Current)
                    {
                        // Each slice overwrites res, so the method returns the height of the last
                        // fitted picture, or 0 when there are no slices. Each image is disposed
                        // after fitting.
                        res = paragraph.FitPicture(image).Height;
                    }
                }
            }
            return res;
        }
    }
}
