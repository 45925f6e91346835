/*
 * Exports a gallery diagram as a grid of picture slides, one for each slice of the diagram. Insert
 * and InsertAsync run the same steps through InsertExecutor. PrepareSlices writes a no-data slide
 * for an empty data set, and it hands over to the data-set base export when no image can be
 * generated. Otherwise it slices the diagram to the content area converted to pixels. The images
 * for those slices are then fetched, and InsertContent puts each one on its own slide, keyed by
 * slice column and row.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using Aspose.Slides;
using Aspose.Slides.Export;
using QuanoLix;
using static PrideRen.AlfaPublicationGenerator;
using Rectangle = System.Drawing.Rectangle;

namespace PrideRen.PowerPoint
{
    public class GalleryDiagramPPPresentation : DataSetPPPresentation
    {
        public GalleryDiagramPPPresentation(AlfaGalleryDiagram aDiagram, String aTitle, String aSubTitle, AlfaViewSummaryItemArray aViewSummary)
              : base(aDiagram, aTitle, aSubTitle, aViewSummary)
        {
        }

        public GalleryDiagramPPPresentation(AlfaGalleryDiagram aDiagram)
            : base(aDiagram)
        {
        }

        /// <summary>
        /// Lets the nested executor reach the base class export, which it uses when the diagram
        /// cannot be rendered as an image.
        /// </summary>
        private void BaseInsert(AsposeSlideExporter anExp)
        {
            base.Insert(anExp);
        }

        public override void Insert(AsposeSlideExporter anExp)
        {
            var executor = new InsertExecutor(anExp, this);
            bool canInsert = executor.PrepareSlices();
            if (!canInsert) { return; }
            var imgAndCoords = EssentialObjects.GetPresentationObjectImages(poDataSet, executor.GetSlices());
            executor.InsertContent(imgAndCoords);
        }

        public override async System.Threading.Tasks.Task InsertAsync(AsposeSlideExporter anExp)
        {
            var executor = new InsertExecutor(anExp, this);
            bool canInsert = executor.PrepareSlices();
            if (!canInsert) { return; }
            var imgAndCoords = await EssentialObjects.GetPresentationObjectImagesAsync(poDataSet, executor.GetSlices());
            executor.InsertContent(imgAndCoords);
        }

        private class InsertExecutor
        {
            private readonly AsposeSlideExporter _exporter;
            private readonly GalleryDiagramPPPresentation _ppPresentation;
            private readonly IPresentation _asposePresentation;
            private ISlide _currentSlide;
            /// <summary>
            /// Set by PrepareSlices and read by GetSlices and InsertContent, so both of those must
            /// run only after PrepareSlices has returned true.
            /// </summary>
            private GalleryDiagramDef.SlicingResult slicingResult;
            private Point _slideStartNumber;
            /// <summary>
            /// This is the exporter's own SlideDict, so keys added here are visible to the
            /// exporter.
            /// </summary>
            private readonly System.Collections.Generic.Dictionary<Tuple<int, int>, ISlide> sDict;
            internal InsertExecutor(AsposeSlideExporter anExporter, GalleryDiagramPPPresentation aPresentation)
            {
                _exporter = anExporter;
                _ppPresentation = aPresentation;
                _asposePresentation = _exporter.Presentation;
                _currentSlide = _exporter.CurrSlide;
                sDict = _exporter.SlideDict;
            }


            internal bool PrepareSlices()
            {
                _ppPresentation.SetSlideInfo(_exporter);
                _slideStartNumber = new Point(0, _exporter.SlideCount.Height);                
                if (_ppPresentation.poDataSet.IsEmpty())
                {
                    ISlide noDataSlide = _ppPresentation.CreateNoDataSlide(_exporter);
                    _exporter.SlideDict.Add(new Tuple<int, int>(_slideStartNumber.X, _slideStartNumber.Y), noDataSlide);
                    _exporter.AddSlideCount(1, 1);
                    return false;
                }
                if (!EssentialObjects.CanGeneratePresentationObjectImage(_ppPresentation.poDataSet))
                {
                    _ppPresentation.BaseInsert(_exporter);
                    return false;
                }
                GalleryDiagramDef def = (_ppPresentation.poDataSet as AlfaGalleryDiagram).DiagramDef;
                SizeF contSize = _exporter.ContentSize;
                // The slicer works in pixels while the exporter's content size is in points, so
                // the size is converted and truncated to whole pixels.
                Size ctSize = new Size((int)PointToPixel(contSize.Width), (int)PointToPixel(contSize.Height));
                slicingResult = def.Slice(_ppPresentation.poDataSet, ctSize, _ppPresentation.bFitToPlaceholder);

                return true;
            }

            internal System.Collections.Generic.IEnumerable<Tuple<Rectangle, int>> GetSlices()
            {
                return slicingResult.Slices;
            }

            internal void InsertContent(System.Collections.Generic.List<Tuple<Rectangle, int, Image>> anImageList)
            {
                int horSlicesCnt = slicingResult.HorSlicesCount;
                int vertSlicesCnt = slicingResult.VertSlicesCount;

                for (int horIter = 0; horIter < horSlicesCnt; horIter++)
                {
                    for (int vertIter = 0; vertIter < vertSlicesCnt; vertIter++)
                    {
                        // The image list must follow the same order as this loop, with the
                        // horizontal slice outer and the vertical slice inner. For example, with 3
                        // vertical slices, horIter 1 and vertIter 2 read index 1*3+2 = 5.
                        int imgIndex = (horIter * vertSlicesCnt + vertIter);
                        Image image = anImageList[imgIndex].Item3;
                        Size imageSize = new Size(image.Width, image.Height);
                        IPPImage ppImage = _asposePresentation.Images.AddImage(image);
                        //and "Dispose()" the image as soon as it's no longer needed.
                        image.Dispose();
                        // Only the first slice can land on the exporter's current slide.
                        // _currentSlide is cleared after each slice, so every later slice gets a
                        // fresh slide.
                        if (_currentSlide == null) { _currentSlide = _exporter.PrepareNextSlide(); }
                        // The key is the slice column plus the start column (0), and the slice row
                        // plus the starting row recorded in PrepareSlices.
                        sDict.Add(new Tuple<int, int>(horIter + _slideStartNumber.X, vertIter + _slideStartNumber.Y), _currentSlide);
                        _ppPresentation.AddTitles(_exporter, _currentSlide);
                        // The frame size is the slice image's pixel size converted to points,
                        // passed to AddPictureFrame together with the fit-to-placeholder flag.
                        SizeF sldSize = new SizeF(
                            AsposeSlidePresentation.PixelToPoint(imageSize.Width),
                            AsposeSlidePresentation.PixelToPoint(imageSize.Height));
                        _exporter.AddPictureFrame(_currentSlide, _exporter.ContentRectangle, sldSize, ppImage, _ppPresentation.bFitToPlaceholder);
                        _exporter.RemovePlaceholderShapes(_currentSlide);
                        _currentSlide = null;
                    }
                }
                // The counts grow by the whole grid once, after all slides are placed.
                _exporter.AddSlideCount(horSlicesCnt, vertSlicesCnt);
                _ppPresentation.AddLegend(_exporter);
                _ppPresentation.AddViewSummary(_exporter);
            }

        }
        /// <summary>
        /// Yields one rectangle per slice, with ids counting from 1 and the vertical index changing
        /// fastest. aPageSize counts nodes per page, not pixels. For example, with NodeWidth 100,
        /// NodeSpaceHorz 20, AreaMargin 10, a page 3 nodes wide and a margin width of 5, slice i=1
        /// starts at X 10+300+60 = 370 with width 300+40 = 340. The yielded rectangle therefore
        /// starts at 365 with width 350.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Tuple<Rectangle, int>> GetRectangles(GalleryDiagramDef rd, int aHorSlideCount, int aVerSlideCount, Size aMargin, Size aPageSize)
      {
          
            int areaMargin = rd.AreaMargin;
            int ndSpVert = rd.NodeSpaceVert;
            int ndSpHorz = rd.NodeSpaceHorz;
            Point start = Point.Empty;
            Size size = Size.Empty;
            int id = 0;
            for (int i = 0; i < aHorSlideCount; i++)
            {
                for (int j = 0; j < aVerSlideCount; j++)
                {
                    start.X = areaMargin + rd.NodeWidth * (aPageSize.Width * i) + ndSpHorz * (aPageSize.Width * i);
                    start.Y = areaMargin + rd.NodeHeight * (aPageSize.Height * j) + ndSpVert * (aPageSize.Height * j);
                    size.Width = rd.NodeWidth * aPageSize.Width + ndSpHorz * (aPageSize.Width - 1);
                    size.Height = rd.NodeHeight * aPageSize.Height + ndSpVert * (aPageSize.Height - 1);
                    Rectangle curSlice = new Rectangle(start.X - aMargin.Width, start.Y - aMargin.Height, size.Width + aMargin.Width * 2, size.Height + aMargin.Height * 2);
                    yield return new Tuple<Rectangle, int>(curSlice, ++id);
                }
            }
      }       
    }   
}
