/*
 * Renders a presentation diagram into page paragraphs of an exported document, and chooses between
 * a tiled diagram and a single dashboard image. The base exporter calls AddContent with a
 * paragraph factory and the client size, and AddContent branches on IsDashboardView. For a
 * diagram, a page presenter lays it out into a grid of page-sized tiles, and each tile image is
 * fitted into its own new paragraph. For a dashboard, one bitmap goes through the base helper
 * instead.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ObdaLix;

namespace PrideRen
{
    public class DiagramPDFExport : PDFExporBase
    {
        /// <summary>
        /// The presentation object handed to the base constructor, cast back; it is null when that
        /// object is not an AlfaPresentationDiagram.
        /// </summary>
        private AlfaPresentationDiagram _diagram
        {
            get
            {
               return _po as AlfaPresentationDiagram;
            }
        }
        
        public DiagramPDFExport(AlfaPresentationDiagram aDiagram,string aTitle, string aSubTitle,AlfaViewSummaryItemArray aViewSummary) : base(aDiagram, aTitle, aSubTitle, aViewSummary)
        {
            
        }



        protected override float AddContent(Func<Syncfusion.DocIO.DLS.IWParagraph> aPageFactory, 
            SizeF aClientSizeInLowResolutionPoints)
        {
            if (_diagram.IsDashboardView == false)
                return CreateDiagramContent(aPageFactory, aClientSizeInLowResolutionPoints);
            return CreateDashboardContent(aPageFactory);
        }

        private float CreateDiagramContent(Func<Syncfusion.DocIO.DLS.IWParagraph> aPageFactory, SizeF aClientSizeInLowResolutionPoints)
        {
            // Holds the height of the most recently fitted page picture, and this last value is
            // the one returned; it stays 0 if the layout yields no pages.
            float maxHeigh = 0;
            
            var dgrm = _diagram.Diagram;
            dgrm.State.SetStandardV1InitialState();
            // The diagram's own presenter is used when it implements IDiagramPagePresenter,
            // otherwise a default one; metafile output is switched off so pages come back as plain
            // images.
            var pgPrsntr = dgrm.PagePresenter as IDiagramPagePresenter ?? new DefaultDiagramPagePresenter();
            pgPrsntr.Init(_diagram, new ImageConverterBase.MetafileOptions()
            {
                Enabled = false
            });
            
            // The layout works in whole millimetres, so the point size is converted and then
            // floored; for example, a width of 10.7 mm becomes 10.
            Size availableClientSizeInMillimiters = 
                AlfaDSize.Floor(new AlfaDSize(
                    AlfaDiagram.ConvertToMillimeter(aClientSizeInLowResolutionPoints.Width, AlfaDiagramFormatSizeUnit.Point), 
                    AlfaDiagram.ConvertToMillimeter(aClientSizeInLowResolutionPoints.Height, AlfaDiagramFormatSizeUnit.Point)));
            
            // Layout returns how many pages the diagram spans across and down; each column is
            // walked top to bottom, and every tile asks the factory for a fresh paragraph.
            var sizeInPages = pgPrsntr.Layout(availableClientSizeInMillimiters);
            int horCount = sizeInPages.Width;
            int vertCount = sizeInPages.Height;

            for (int ix = 0; ix < horCount; ix++)
            {
                for (int iy = 0;iy < vertCount; iy++)
                {
                    AlfaDSize dgAttributes = AlfaDSize.Empty;
                    Syncfusion.DocIO.DLS.IWParagraph paragraph = aPageFactory();
                    // The page image is disposed once FitPicture has placed it.
                    using (Image img = pgPrsntr.GetPageImage(ix, iy, ref dgAttributes))
                    {
                        var currPage = paragraph.FitPicture(img);
                        
                        maxHeigh = currPage.Height;
                    }
                }
            }

            return maxHeigh;
        }

        private float CreateDashboardContent(Func<Syncfusion.DocIO.DLS.IWParagraph> aPageFactory)
        {
            using (Image dashboardImg = _diagram.GetBitmap())
            {
                return CreateOnePageImageContent(dashboardImg, aPageFactory);
            }
        }
    }
}
