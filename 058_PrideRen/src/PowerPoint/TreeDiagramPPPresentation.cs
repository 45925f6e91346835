/*
 * Renders a tree diagram and places it on a slide of the exporter, then adds legend and view
 * summary slides after it. The exporter's SlideDict and SlideCount are shared: the slide is keyed
 * by (0, current row height), and AddSlideCount moves the count on before the following slides are
 * added. Rendering and the picture frame use the presentation's metafile and fit settings.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Aspose.Slides;
using QuanoLix;

namespace PrideRen.PowerPoint
{
    /// <summary>
    /// Puts a tree diagram on one slide as a picture drawn by PresentationTreeDiagramConverter:
    /// a metafile when the presentation renders as metafile, a bitmap otherwise. An empty
    /// diagram gives a "no data" slide.
    /// </summary>
    public class TreeDiagramPPPresentation : AsposeSlidePresentation
    {
        public TreeDiagramPPPresentation(AlfaPresentationTreeDiagram aDiagram, string aTitle, string aSubTitle, AlfaViewSummaryItemArray aViewSummary)
              : base(aDiagram, aTitle, aSubTitle, aViewSummary)
        {
        }

        public TreeDiagramPPPresentation(AlfaPresentationTreeDiagram aDiagram)
            : base(aDiagram)
        {
        }

        public override void Insert(AsposeSlideExporter anExp)
        {
            SetSlideInfo(anExp);
            var slideDict = anExp.SlideDict;
            // The row is captured before any slide is added, so the key is the row this diagram
            // starts on.
            Point slideStartNumber = new Point(0, anExp.SlideCount.Height);
            AlfaPresentationTreeDiagram diagram = (AlfaPresentationTreeDiagram)presObject;

            if (diagram.IsEmpty())
            {
                ISlide noDataSlide = CreateNoDataSlide(anExp);
                slideDict.Add(new Tuple<int, int>(slideStartNumber.X, slideStartNumber.Y), noDataSlide);
                anExp.AddSlideCount(1, 1);
                // Returning here skips AddLegend and AddViewSummary, so an empty diagram gets only
                // the no-data slide.
                return;
            }

            using (PresentationTreeDiagramConverter conv = new PresentationTreeDiagramConverter(diagram, null))
            {
                AlfaPOImage image;
                if (bRenderAsMetafile)
                {
                    conv.MeasureGraph();
                    RectangleF bounds = conv.LaneBoundRect;
                    // Measured lane bounds plus the margin on both sides, e.g. right 400 and
                    // bottom 300 with margin 10 give 420 x 320.
                    Size size = new Size((int)(bounds.Right + diagram.Margin * 2), (int)(bounds.Bottom + diagram.Margin * 2));
                    image = conv.GetMetafile(size, Point.Empty);
                }
                else
                {
                    image = conv.GetBitmap();
                }

                // The rendered image is disposed once it has been added to the presentation,
                // before the converter is disposed.
                using (image)
                {
                    IPPImage ppImage = image.Image is Metafile metafile
                        ? AddMetafileImageFile(anExp.Presentation, anExp.OutputPath, metafile)
                        : anExp.Presentation.Images.AddImage(image.Image);

                    ISlide slide = anExp.CurrSlide ?? anExp.PrepareNextSlide();
                    slideDict.Add(new Tuple<int, int>(slideStartNumber.X, slideStartNumber.Y), slide);
                    AddTitles(anExp, slide);
                    // Pixel dimensions become points, the unit of the content rectangle.
                    SizeF imageSize = new SizeF(PixelToPoint(image.Width), PixelToPoint(image.Height));
                    anExp.AddPictureFrame(slide, anExp.ContentRectangle, imageSize, ppImage, bFitToPlaceholder);
                    anExp.RemovePlaceholderShapes(slide);
                }
            }
            // Counted after the picture slide so the legend and summary slides land on the
            // following rows.
            anExp.AddSlideCount(1, 1);
            AddLegend(anExp);
            AddViewSummary(anExp);
        }
    }
}
