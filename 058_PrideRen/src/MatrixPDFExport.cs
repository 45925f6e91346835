/*
 * Exports a matrix into the Word document as a grid of page-sized bitmaps. AddContent saves the
 * scroll and zoom, and its finally block restores them with a new layout, so the on-screen matrix
 * is unchanged even if rendering fails. AddContentImpl renders at zoom 1 from the origin. For each
 * tile it shifts the matrix by the tile's pixel offset and shifts it back afterwards.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using Syncfusion.DocIO.DLS;
using System;
using System.Drawing;

namespace PrideRen
{
    public class MatrixPDFExport : PDFExporBase
    {
        private AlfaMatrix _matrix => (_po as AlfaMatrix);
        public MatrixPDFExport(AlfaMatrix aMatrix, string aTitle, string aSubTitle, AlfaViewSummaryItemArray aViewSummary) :
            base(aMatrix, aTitle, aSubTitle, aViewSummary)
        { }

        protected override float AddContent(Func<IWParagraph> aPageFactory, SizeF aClientSizeInLowResolutionPoints)
        {
            int curXScroll = _matrix.XScroll;
            int curYscroll = _matrix.YScroll;
            float curScaleFactor = _matrix.Zoom.Factor;

            try
            {
                return AddContentImpl(aPageFactory, aClientSizeInLowResolutionPoints);
            }
            finally
            {
                _matrix.XScroll = curXScroll;
                _matrix.YScroll = curYscroll;
                _matrix.Zoom.Factor = curScaleFactor;
                _matrix.CreateLayout();
            }
        }

        private float AddContentImpl(Func<IWParagraph> aPageFactory, SizeF aClientSizeInLowResolutionPoints)
        {
            // Reset before slicing so the slice calculation sees the unscrolled layout at zoom 1.
            _matrix.XScroll = 0;
            _matrix.YScroll = 0;
            _matrix.Zoom.Factor = 1;
            _matrix.CreateLayout();

            SizeF clientSizeInLowResolutionPoints = aClientSizeInLowResolutionPoints;
            Size aClientSize = new Size((int)UnitConversion.LowResPointsToPixels(clientSizeInLowResolutionPoints.Width), (int)UnitConversion.LowResPointsToPixels(clientSizeInLowResolutionPoints.Height));
            AlfaMatrix.MatrixExportSlicing slicingInfo = _matrix.CalculateExportSlicing(aClientSize, false);
            float res = 0;

            MatrixConverter converter = new MatrixConverter(_matrix);
            converter.DrawSelection = false;

            int contentPageWidth = slicingInfo.ContentPageWidth;
            for (int i = 0; i < slicingInfo.HorSlicesCount; ++i)
            {
                int startPixelX = i * contentPageWidth;
                for (int j = 0; j < slicingInfo.VertSlicesCount; ++j)
                {
                    // Vertical slices have their own start and height, whereas horizontal slices
                    // step by a fixed page width.
                    int startPixelY = slicingInfo.VertSliceStarts[j];
                    if (startPixelX != 0 || startPixelY != 0)
                    {
                        _matrix.UpdateMatrixByScroll(startPixelX, startPixelY);
                    }
                    // Every tile uses the full page width plus the fixed width. Its height is the
                    // slice's height plus the fixed height.
                    Size resultSize = new Size(_matrix.FixedWidth + contentPageWidth, _matrix.FixedHeight + slicingInfo.VertSliceHeights[j]);

                    var paragraph = aPageFactory();
                    using (var image = converter.GetBitmap(resultSize).Image)
                    {
                        res = paragraph.FitPicture(image).Height;
                    }

                    if (startPixelX != 0 || startPixelY != 0)
                    {
                        // The negated offset returns the matrix to the origin, so the next tile's
                        // offset is applied from there.
                        _matrix.UpdateMatrixByScroll(-startPixelX, -startPixelY);
                    }
                }
            }
            return res;
        }
    }
}
