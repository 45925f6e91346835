/*
 * Exports a diagram as picture slides. The diagram's scroll and zoom are reset so a page presenter
 * can split it into a grid of page images, each placed on its own slide. The original view is
 * restored afterwards, even when export fails or returns early. In fit-to-placeholder mode the
 * default presenter gets the whole diagram size as its page size; otherwise pages are cut to the
 * slide content area converted to millimetres. Slides are registered in the exporter's SlideDict
 * by page coordinates, below the content exported earlier.
 */
using System;
using System.Collections.Generic;
using Aspose.Slides;
using System.Drawing;
using System.Drawing.Imaging;
using QuanoLix;

namespace PrideRen.PowerPoint
{
    public class DiagramPPPresentation : AsposeSlidePresentation
    {
        AlfaPresentationDiagram poDiagram;

        public DiagramPPPresentation(AlfaPresentationDiagram aDiagram, string aTitle, string aSubTitle, AlfaViewSummaryItemArray aViewSummary)
            : base(aDiagram, aTitle, aSubTitle, aViewSummary)
        {
            poDiagram = aDiagram;
            bRenderAsMetafile = true;
            // Dashboard views are fitted into the placeholder instead of being paged by slide
            // size.
            bFitToPlaceholder = aDiagram.IsDashboardView;
        }
        public DiagramPPPresentation(AlfaPresentationDiagram aDiagram)
            : base(aDiagram)
        {
            poDiagram = aDiagram;
            bRenderAsMetafile = true;
        }

        public override AlfaPresentationObject PresentationObject
        {
            get { return poDiagram; }
        }

        public override void Insert(AsposeSlideExporter anExp)
        {
            IPresentation pres = anExp.Presentation;
            ISlide slide = anExp.CurrSlide;
            var orgSlideSize = anExp.OrgSlideSize;
            string dstFolder = anExp.OutputPath;

            // View state saved here is restored in the finally block.
            Point savedScroll = poDiagram.CurrScrollPosition;
            float savedZoom = poDiagram.Zoom.Factor;

            try
            {

                SetSlideInfo(anExp);

                var slideOffset = new Point(0, anExp.SlideCount.Height);
                Dictionary<Tuple<int, int>, ISlide> slideDict = anExp.SlideDict;

                if (poDiagram.IsEmpty())
                {
                    ISlide noDataSlide = CreateNoDataSlide(anExp);
                    slideDict.Add(new Tuple<int, int>(slideOffset.X, slideOffset.Y), noDataSlide);
                    anExp.AddSlideCount(1, 1);
                    return;
                }

                // Renders from the diagram origin at zoom 1, whatever the current view is.
                poDiagram.CurrScrollPosition = new Point(0, 0);
                poDiagram.SetZoomFactor(1f);

                // The exporter's metafile option overrides the value set by the constructor.
                bRenderAsMetafile = anExp.MFOptions.Enabled;

                Size diaPageSize = Size.Empty;
                IDiagramPagePresenter presenter = null;

                // find out the page count
                if (bFitToPlaceholder)
                {
                    // The page size equals the diagram size.
                    presenter = new DefaultDiagramPagePresenter();
                    presenter.Init(poDiagram, anExp.MFOptions);
                    diaPageSize = presenter.DiagramSize;
                }
                else
                {
                    // Uses the diagram's own presenter when it implements IDiagramPagePresenter;
                    // otherwise the default presenter.
                    presenter = poDiagram.Diagram.PagePresenter as IDiagramPagePresenter;
                    if (presenter == null)
                    {
                        presenter = new DefaultDiagramPagePresenter();
                    }

                    presenter.Init(poDiagram, anExp.MFOptions);

                    // The content area in points is converted to whole millimetres for the
                    // presenter.
                    var size = anExp.ContentSize;
                    AlfaDSize alfaSize = AlfaDSize.Empty;
                    alfaSize.Width = AlfaDiagram.ConvertToMillimeter(size.Width, AlfaDiagramFormatSizeUnit.Point);
                    alfaSize.Height = AlfaDiagram.ConvertToMillimeter(size.Height, AlfaDiagramFormatSizeUnit.Point);
                    diaPageSize = AlfaDSize.Floor(alfaSize);
                }

                // Layout returns the page counts across and down.
                Size pageSize = presenter.Layout(diaPageSize);
                int hCount = pageSize.Width;
                int vCount = pageSize.Height;

                for (int x = 0; x < hCount; x++)
                {
                    for (int y = 0; y < vCount; y++)
                    {
                        AlfaDSize imgSize = AlfaDSize.Empty;
                        // imgSize receives the page size in millimetres, which is converted below
                        // to points for the picture frame.
                        var img = presenter.GetPageImage(x, y, ref imgSize);

                        IPPImage ppImage = null;

                        if (img is Metafile)
                        {
                            Metafile mFile = (Metafile)img;
                            ppImage = AddMetafileImageFile(pres, dstFolder, mFile);
                            mFile.Dispose();
                        }
                        else
                        {
                            ppImage = pres.Images.AddImage(img);
                            // Raster images are disposed once they are added; metafiles once
                            // AddMetafileImageFile has drawn them.
                            img.Dispose();
                        }

                        // The first page reuses the exporter's current slide; later pages get new
                        // slides.
                        if (slide == null)
                        {
                            slide = anExp.PrepareNextSlide();
                        }

                        slideDict.Add(new Tuple<int, int>(x + slideOffset.X, y + slideOffset.Y), slide);
                        AddTitles(anExp, slide);
                        SizeF imageSize = new SizeF(MillimeterToPoint(imgSize.Width), MillimeterToPoint(imgSize.Height));
                        anExp.AddPictureFrame(slide, anExp.ContentRectangle, imageSize, ppImage, bFitToPlaceholder);
                        anExp.RemovePlaceholderShapes(slide);
                        slide = null;
                    }
                }

                // Reports the page grid so that the next object's slide offsets start below these
                // rows.
                anExp.AddSlideCount(hCount, vCount);
                AddLegend(anExp);
                AddViewSummary(anExp);
            }
            finally
            {
                poDiagram.CurrScrollPosition = savedScroll;
                poDiagram.SetZoomFactor(savedZoom);
            }

        }
    }
}
