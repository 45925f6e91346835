/*
 * Exports a matrix as a grid of slides, rendering each slice at zoom 1 and scrolling the matrix
 * between slices. Insert saves scroll and zoom, then writes a no-data slide if the matrix is
 * empty. Otherwise it resets scroll and zoom, rebuilds the layout and gets a slicing. In that
 * slicing, columns step by a fixed page width, while rows use arrays of start positions and
 * heights for each slice. Each slice is drawn as a metafile or bitmap, scrolled back and placed on
 * its own slide, and the finally block restores the saved state on every exit.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Aspose.Slides;
using Aspose.Slides.Export;
using QuanoLix;

namespace PrideRen.PowerPoint
{
  public class MatrixPPPresentation : AsposeSlidePresentation 
  {
    private AlfaMatrix poMatrix;

    public MatrixPPPresentation(AlfaMatrix aMatrix, String aTitle, String aSubTitle, AlfaViewSummaryItemArray aViewSummary)
      : base(aMatrix, aTitle, aSubTitle, aViewSummary)
    {
      poMatrix = aMatrix;
      // This is only a default. Insert replaces it with the exporter's metafile setting before
      // rendering.
      bRenderAsMetafile = true;
    }

        public MatrixPPPresentation(AlfaMatrix aMatrix)
            : base(aMatrix)
        {
            poMatrix = aMatrix;
            bRenderAsMetafile = true;
        }

        public override AlfaPresentationObject PresentationObject
        {
            get { return poMatrix; }
        }

        public override void Insert(AsposeSlideExporter anExp)
    {
            IPresentation pres = anExp.Presentation;
            ISlide slide = anExp.CurrSlide;
            SizeF orgSize = anExp.OrgSlideSize;
            String outPath = anExp.OutputPath;

            int memxscroll = poMatrix.XScroll;
            int memyscroll = poMatrix.YScroll;
            // Saved with the scroll values so the finally block can restore the view that was
            // there before the export.
            float memzoom = poMatrix.Zoom.Factor;
            try
            {
                SetSlideInfo(anExp);
                var slideDict = anExp.SlideDict;
                Point slideStartNumber = new Point(0, anExp.SlideCount.Height);
                if (poMatrix.IsEmpty())
                {
                    ISlide noDataSlide = CreateNoDataSlide(anExp);
                    slideDict.Add(new Tuple<int, int>(slideStartNumber.X, slideStartNumber.Y), noDataSlide);
                    anExp.AddSlideCount(1, 1);
                    return;
                }
                // Scroll and zoom are reset and the layout rebuilt, so slicing sizes and offsets
                // refer to the unscrolled matrix at zoom 1.
                poMatrix.XScroll = 0;
                poMatrix.YScroll = 0;
                poMatrix.Zoom.Factor = 1.0F;
                poMatrix.CreateLayout();
                SizeF contSize = anExp.ContentSize;
                Size ctSize = new Size((int)PointToPixel(contSize.Width), (int)PointToPixel(contSize.Height));
                AlfaMatrix.MatrixExportSlicing slicing = poMatrix.CalculateExportSlicing(ctSize, bFitToPlaceholder);
                int horSlicesCnt = slicing.HorSlicesCount;
                int vertSlicesCnt = slicing.VertSlicesCount;
                int ctW = slicing.ContentPageWidth;

                // Vertical slices can differ in height, so row offsets and heights come from these
                // arrays indexed by vertIdx. Horizontal offsets are simply sliceHorz * ctW.
                AlfaIntArray vertSliceStarts = slicing.VertSliceStarts;
                AlfaIntArray vertSliceHeights = slicing.VertSliceHeights;
                MatrixConverter converter = new MatrixConverter(poMatrix);
                converter.DrawSelection = false;
                converter.MFOptions = anExp.MFOptions;
                bRenderAsMetafile = anExp.MFOptions.Enabled;
                for (int sliceHorz = 0; sliceHorz < horSlicesCnt; sliceHorz++)
                {

                    for (int vertIdx = 0; vertIdx < vertSlicesCnt; vertIdx++)
                    {

                        int horzScrl = sliceHorz * ctW;
                        int vertScrl = vertSliceStarts[vertIdx];
                        if (horzScrl != 0 || vertScrl != 0)
                        {
                            // Shifts the drawing by the slice's pixel offset. The same offsets are
                            // negated after rendering, so every slice starts from the origin.
                            poMatrix.UpdateMatrixByScroll(horzScrl, vertScrl);
                        }
                        // Width is always the full page width ctW, and height is the vertical
                        // slice's own height. Both add the matrix's fixed area.
                        Size imageSize = new Size(poMatrix.FixedWidth + ctW, poMatrix.FixedHeight + vertSliceHeights[vertIdx]);
                        IPPImage ppImage = null;
                        if (bRenderAsMetafile)
                        {
                            Metafile metafile = (Metafile)converter.GetMetafile(imageSize).Image;
                            ppImage = AddMetafileImageFile(pres, outPath, metafile);
                            metafile.Dispose();
                            if (horzScrl != 0 || vertScrl != 0)
                            {
                                poMatrix.UpdateMatrixByScroll(-horzScrl, -vertScrl);
                            }
                        }
                        else
                        {
                            AlfaPOImage aloi = converter.GetBitmap(imageSize);
                            if (horzScrl != 0 || vertScrl != 0)
                            {
                                poMatrix.UpdateMatrixByScroll(-horzScrl, -vertScrl);
                            }
                            ppImage = pres.Images.AddImage(aloi.Image);
                            aloi.Image.Dispose();
                        }
                        // Only the first slice may reuse the exporter's current slide, because
                        // slide is reset to null after each one.
                        if (slide == null) { slide = anExp.PrepareNextSlide(); }
                        // Keys are (slice column, starting row plus vertical slice index), which
                        // matches the grid size later passed to AddSlideCount.
                        slideDict.Add(new Tuple<int, int>(sliceHorz + slideStartNumber.X, vertIdx + slideStartNumber.Y), slide);
                        AddTitles(anExp, slide);
                        SizeF sldSize = new SizeF(PixelToPoint(imageSize.Width), PixelToPoint(imageSize.Height));
                        anExp.AddPictureFrame(slide, anExp.ContentRectangle, sldSize, ppImage, bFitToPlaceholder);
                        anExp.RemovePlaceholderShapes(slide);
                        slide = null;
                    }
                }
                anExp.AddSlideCount(horSlicesCnt, vertSlicesCnt);
                AddLegend(anExp);
                AddViewSummary(anExp);
            }
            finally
            {
                //(recover original scrolling)  
                poMatrix.XScroll = memxscroll;
                poMatrix.YScroll = memyscroll;
                poMatrix.Zoom.Factor = memzoom;
                poMatrix.CreateLayout();
            }
        }
    }
}
