/*
 * Exports a Gantt diagram as a grid of slides by rendering it slice by slice at zoom 1. Insert
 * saves the diagram's scroll and zoom, then writes a no-data slide if the diagram is empty.
 * Otherwise it resets scroll and zoom, rebuilds the layout and asks the diagram for a slicing of
 * the content area. For each slice it scrolls the diagram to that slice, renders the fixed area
 * plus the slice as a metafile or bitmap, scrolls back and places the picture on its own slide. A
 * finally block restores the saved scroll, zoom and layout on every exit, including the empty
 * case.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Aspose.Slides;
using Aspose.Slides.Export;
using QuanoLix;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace PrideRen.PowerPoint
{
  public class GanttPPPresentation : AsposeSlidePresentation
  {
        private AlfaPresentationGanttDiagram poGantt;

        public GanttPPPresentation(AlfaPresentationGanttDiagram aGantt, String aTitle, String aSubTitle, AlfaViewSummaryItemArray aViewSummary)
            : base(aGantt, aTitle, aSubTitle, aViewSummary)
      {
        poGantt = aGantt;
        // This is only a default. Insert replaces it with the exporter's metafile setting before
        // rendering any slices.
        bRenderAsMetafile = true;
      }

        public GanttPPPresentation(AlfaPresentationGanttDiagram aGantt)
            : base(aGantt)
        {
            poGantt = aGantt;
            bRenderAsMetafile = true;
        }

        public override AlfaPresentationObject PresentationObject
        {
            get { return poGantt; }
        }

        public override void Insert(AsposeSlideExporter anExp)
      {
            IPresentation pres = anExp.Presentation;
            ISlide slide = anExp.CurrSlide;
            SizeF orgSize = anExp.OrgSlideSize;
            String outPath = anExp.OutputPath;
            // Saved so that the finally block can restore the view after the export changes scroll
            // and zoom.
            int memxscroll = poGantt.XScroll;
            int memyscroll = poGantt.YScroll;
            float memzoom = poGantt.Zoom.Factor;

            try
            {
                SetSlideInfo(anExp);
                var slideDict = anExp.SlideDict;
                Point slideStartNumber = new Point(0, anExp.SlideCount.Height);

                if (poGantt.IsEmpty())
                {
                    ISlide noDataSlide = CreateNoDataSlide(anExp);
                    slideDict.Add(new Tuple<int, int>(slideStartNumber.X, slideStartNumber.Y), noDataSlide);
                    anExp.AddSlideCount(1, 1);
                    return;
                }

                // The slicing and the scroll offsets below are computed from the unscrolled layout
                // at zoom 1, so that state is set and the layout rebuilt first.
                poGantt.SetScroll(0, 0);
                poGantt.Zoom.Factor = 1.0F;
                poGantt.CreateLayout();

                SizeF contSize = anExp.ContentSize;
                Size ctSize = new Size((int)PointToPixel(contSize.Width), (int)PointToPixel(contSize.Height));

                AlfaPresentationGanttDiagram.GanttExportSlicing slicing = poGantt.CalculateExportSlicing(ctSize, bFitToPlaceholder);
                int horSlicesCnt = slicing.HorSlicesCount;
                int vertSlicesCnt = slicing.VertSlicesCount;
                int ctW = slicing.ContentPageWidth;
                int ctH = slicing.ContentPageHeight;
                int sliceCntCols = slicing.SliceContentCols;
                int sliceCntRows = slicing.SliceContentRows;
                int wholeCntCols = slicing.ContentCols;
                int wholeCntRows = slicing.ContentRows;
                Size cellSize = slicing.CellSize;
                GanttDiagramConverter converter = new GanttDiagramConverter(poGantt);
                converter.DrawSelection = false;
                converter.DrawExpandCollapse = false;
                converter.DrawGanttOnly = false;
                converter.StartTextInVisibleSection = false;
                converter.MFOptions = anExp.MFOptions;
                bRenderAsMetafile = anExp.MFOptions.Enabled;
                for (int sliceHorz = 0; sliceHorz < horSlicesCnt; sliceHorz++)
                {
                    for (int sliceVert = 0; sliceVert < vertSlicesCnt; sliceVert++)
                    {
                        // The pixel offset of a slice is its index times the page size. For
                        // example, slice column 2 with a page width of 800 scrolls by 1600.
                        int horzScrl = sliceHorz * ctW;
                        int vertScrl = sliceVert * ctH;
                        // The first slice needs no scrolling. Every other slice sets the cell
                        // scroll position and shifts the drawing by the slice's pixel offset.
                        if (horzScrl != 0 || vertScrl != 0)
                        {
                            poGantt.SetScroll(sliceHorz * sliceCntCols, sliceVert * sliceCntRows);
                            poGantt.UpdateDiagramByScroll(horzScrl, vertScrl);
                        }
                        IPPImage ppImage = null;
                        // The last slice is clipped to the cells that remain. For example, with
                        // page width 800, 25 columns, 10 columns per slice and 40-pixel cells,
                        // slice 2 has (25-20)*40 = 200 pixels, so realW is 200.
                        int realW = Math.Min(ctW, (wholeCntCols - sliceHorz * sliceCntCols) * cellSize.Width);
                        int realH = Math.Min(ctH, (wholeCntRows - sliceVert * sliceCntRows) * cellSize.Height);
                        // The image size adds the diagram's fixed area to the slice content.
                        Size imageSize = new Size(poGantt.FixedWidth + realW, poGantt.FixedHeight + realH);
                        if (bRenderAsMetafile)
                        {
                            Metafile metafile = (Metafile)converter.GetMetafileUsingScroll(imageSize);
                            ppImage = AddMetafileImageFile(pres, outPath, metafile);
                            metafile.Dispose();
                            // The scroll is undone after rendering, so the next slice's offset is
                            // again applied from the origin.
                            if (horzScrl != 0 || vertScrl != 0)
                            {
                                poGantt.SetScroll(0, 0);
                                poGantt.UpdateDiagramByScroll(-horzScrl, -vertScrl);
                            }

                        }
                        else
                        {
                            Image image = converter.GetBitmapUsingScroll(imageSize);
                            if (horzScrl != 0 || vertScrl != 0)
                            {
                                poGantt.SetScroll(0, 0);
                                poGantt.UpdateDiagramByScroll(-horzScrl, -vertScrl);
                            }
                            ppImage = pres.Images.AddImage(image);
                            image.Dispose();
                        }
                        // Only the first slice can use the exporter's current slide. Setting slide
                        // to null after each frame forces a new slide for the rest.
                        if (slide == null) { slide = anExp.PrepareNextSlide(); }
                        // Keys are (slice column, starting row plus slice row), which matches the
                        // grid size later passed to AddSlideCount.
                        slideDict.Add(new Tuple<int, int>(sliceHorz + slideStartNumber.X, sliceVert + slideStartNumber.Y), slide);

                        AddTitles(anExp, slide);
                        SizeF sldSize = new SizeF(
                            PixelToPoint(imageSize.Width),
                            PixelToPoint(imageSize.Height));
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
                poGantt.SetScroll(memxscroll, memyscroll);
                poGantt.Zoom.Factor = memzoom;
                poGantt.CreateLayout();
            }
        }

     }
}
