/*
 * Exports a Gantt diagram into the Word document as a grid of page-sized bitmaps. AddContent saves
 * the scroll and zoom, resets the scroll to the origin and lays the chart out, then tiles it. Its
 * finally block restores the view even if rendering throws. Each tile is reached by scrolling the
 * chart by whole cells and shifting the drawing by the tile's pixel offset, and both are undone
 * before the next tile.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using Syncfusion.DocIO.DLS;
using System;
using System.Drawing;
using System.Linq;

namespace PrideRen
{
    public class GanttPDFExport : PDFExporBase
    {
        private AlfaPresentationGanttDiagram _gantt => (_po as AlfaPresentationGanttDiagram);
        public GanttPDFExport(AlfaPresentationGanttDiagram aGantt, string aTitle, string aSubTitle, AlfaViewSummaryItemArray aViewSummary) :
            base(aGantt, aTitle, aSubTitle, aViewSummary)
        { }

        /// <summary>
        /// Lays the chart out again from the origin before slicing; the scroll and zoom values read
        /// here are restored afterwards.
        /// </summary>
        protected override float AddContent(Func<IWParagraph> aPageFactory, SizeF aClientSizeInLowResolutionPoints)
        {
            int curXScroll = _gantt.XScroll;
            int curYscroll = _gantt.YScroll;
            float curScaleFactor = _gantt.Zoom.Factor;

            try
            {
                _gantt.SetScroll(0, 0);
                _gantt.CreateLayout();
                return AddContentImpl(aPageFactory, aClientSizeInLowResolutionPoints);
            }
            finally
            {
                _gantt.Zoom.Factor = curScaleFactor;
                _gantt.SetScroll(curXScroll, curYscroll);
                _gantt.CreateLayout();
            }
        }

        private float AddContentImpl(Func<IWParagraph> aPageFactory, SizeF aClientSizeInLowResolutionPoints)
        {
            SizeF clientSizeInLowResolutionPoints = aClientSizeInLowResolutionPoints;
            Size aClientSize = new Size((int)UnitConversion.LowResPointsToPixels(clientSizeInLowResolutionPoints.Width), (int)UnitConversion.LowResPointsToPixels(clientSizeInLowResolutionPoints.Height));
            float res = 0;

            // The slicing supplies the tile counts, the page content size in pixels and in cells,
            // and the total content size in cells.
            AlfaPresentationGanttDiagram.GanttExportSlicing slicingInfo = _gantt.CalculateExportSlicing(aClientSize, false);
            GanttDiagramConverter converter = new GanttDiagramConverter(_gantt);
            // Selection marks, expand/collapse glyphs and metafile output are turned off so each
            // tile is drawn as a plain bitmap.
            converter.DrawSelection = false;
            converter.DrawExpandCollapse = false;
            converter.DrawGanttOnly = false;
            converter.StartTextInVisibleSection = false;
            converter.MFOptions = new ImageConverterBase.MetafileOptions { Enabled = false };

            int horSlicesCount = slicingInfo.HorSlicesCount;
            int vertSlicesCount = slicingInfo.VertSlicesCount;

            int contentPageWidth = slicingInfo.ContentPageWidth;
            int contentPageHeight = slicingInfo.ContentPageHeight;

            int sliceContentCols = slicingInfo.SliceContentCols;
            int sliceContentRows = slicingInfo.SliceContentRows;

            int contentCols = slicingInfo.ContentCols;
            int contentRows = slicingInfo.ContentRows;

            Size cellSize = slicingInfo.CellSize;

            // Tiles go column by column: all vertical slices of one horizontal strip come before
            // the next strip.
            for (int i = 0; i < horSlicesCount; ++i)
            {
                int startPixelX = i * contentPageWidth;
                for (int j = 0; j < vertSlicesCount; ++j)
                {
                    int startPixelY = j * contentPageHeight;
                    // The first tile is already at the origin, so it needs no scroll or offset.
                    if (startPixelX != 0 || startPixelY != 0)
                    {
                        _gantt.SetScroll(i * sliceContentCols, j * sliceContentRows);
                        _gantt.UpdateDiagramByScroll(startPixelX, startPixelY);
                    }
                    // The last column or row of tiles is clamped to the remaining cells. For
                    // example, with page width 800, 50 columns, 20 columns per slice and cell
                    // width 40, at i = 2 the width is min(800, 10 × 40) = 400.
                    int contentWidth = Math.Min(contentPageWidth, (contentCols - i * sliceContentCols) * cellSize.Width);
                    int contentHeight = Math.Min(contentPageHeight, (contentRows - j * sliceContentRows) * cellSize.Height);

                    // The fixed width and height are added on top of every tile's content size.
                    Size resultSize = new Size(_gantt.FixedWidth + contentWidth, _gantt.FixedHeight + contentHeight);

                    var paragraph = aPageFactory();
                    using (var image = converter.GetBitmapUsingScroll(resultSize))
                    {
                        res = paragraph.FitPicture(image).Height;
                    }

                    // Undone so each tile's offsets are applied from the origin rather than
                    // accumulating.
                    if (startPixelX != 0 || startPixelY != 0)
                    {
                        _gantt.SetScroll(0, 0);
                        _gantt.UpdateDiagramByScroll(-startPixelX, -startPixelY);
                    }
                }
            }
            // Height of the last fitted picture, or 0 when there are no tiles.
            return res;
        }
    }
}
