/*
 * Exports a business-graphics presentation object to a slide as a single picture. Insert and
 * InsertAsync run the same steps through the nested InsertExecutor. PrepareForInsert records the
 * slide info and the starting slide row, and it ends the export with a no-data slide when the
 * object is empty. Otherwise the object's image is fetched, either synchronously or awaited.
 * InsertContent then puts the image on the exporter's current slide or a new one, registers that
 * slide, and adds titles, legend and view summary.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using Aspose.Slides;
using Aspose.Slides.Export;
using QuanoLix;

namespace PrideRen.PowerPoint
{
    public class BusinessGraphicsPPPresentation : AsposeSlidePresentation
    {
        /// <summary>
        /// The same object is passed to the base constructor and kept here with its own type, so
        /// PresentationObject and the executor's empty check can use it.
        /// </summary>
        private AlfaPresentationBusinessGraphics poBG;

        public BusinessGraphicsPPPresentation(AlfaPresentationBusinessGraphics aBG, String aTitle, String aSubTitle, AlfaViewSummaryItemArray aViewSummary)
              : base(aBG, aTitle, aSubTitle, aViewSummary)
        {
            poBG = aBG;
        }

        public BusinessGraphicsPPPresentation(AlfaPresentationBusinessGraphics aBG)
            : base(aBG)
        {
            poBG = aBG;
        }

        public override AlfaPresentationObject PresentationObject
        {
            get { return poBG; }
        }

        public override void Insert(AsposeSlideExporter anExp)
        {
            InsertExecutor executor = new InsertExecutor(anExp, this);
            bool canInsert = executor.PrepareForInsert();
            if (!canInsert) { return; }
            Image anImage = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage((AlfaPresentationObject)poBG, (System.Collections.Generic.ICollection<string>)null);
            executor.InsertContent(anImage);
        }

        public override async System.Threading.Tasks.Task InsertAsync(AsposeSlideExporter anExp)
        {
            InsertExecutor executor = new InsertExecutor(anExp, this);
            bool canInsert = executor.PrepareForInsert();
            if (!canInsert) { return; }
            Image anImage = await AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImageAsync(poBG, null);
            executor.InsertContent(anImage);
        }

        /// <summary>
        /// Holds one insert's state between the preparation step and the content step.
        /// PrepareForInsert must run first because it sets _slideStartNumber.
        /// </summary>
        private class InsertExecutor
        {
            private readonly AsposeSlideExporter _exporter;
            private readonly BusinessGraphicsPPPresentation _ppPresentation;
            private ISlide _currSlide;
            private Point _slideStartNumber;

            internal InsertExecutor(AsposeSlideExporter anExp, BusinessGraphicsPPPresentation aBgPresentation)
            {
                _exporter = anExp;
                _ppPresentation = aBgPresentation;
                // Reuses the exporter's current slide when there is one. A null value makes
                // InsertContent request a new slide.
                _currSlide = anExp.CurrSlide;

            }

            internal bool PrepareForInsert()
            {
                _ppPresentation.SetSlideInfo(_exporter);
                // Slides are keyed as (column, row). This object starts at column 0 and at the row
                // equal to the exporter's current vertical slide count.
                _slideStartNumber = new Point(0, _exporter.SlideCount.Height);
                if (_ppPresentation.poBG.IsEmpty())
                {
                    ISlide noDataSlide = _ppPresentation.CreateNoDataSlide(_exporter);
                    _exporter.SlideDict.Add(new Tuple<int, int>(_slideStartNumber.X, _slideStartNumber.Y), noDataSlide);
                    _exporter.AddSlideCount(1, 1);
                    return false;
                }
                return true;
            }

            internal void InsertContent(Image anImage)
            {
                if (anImage != null)
                {
                    // An image 10 pixels tall or less adds no slide and no slide count, but the
                    // legend and view summary below are still added.
                    if (anImage.Height > 10)
                    {
                        if (_currSlide == null) { _currSlide = _exporter.PrepareNextSlide(); }
                        _ppPresentation.AddImage(_currSlide, anImage, _exporter.ContentStart.X, _exporter.ContentStart.Y, _exporter.ContentSize.Width, _exporter.ContentSize.Height);
                        _exporter.SlideDict.Add(new Tuple<int, int>(0, _slideStartNumber.Y), _currSlide);

                        _ppPresentation.AddTitles(_exporter, _currSlide);
                        _exporter.RemovePlaceholderShapes(_currSlide);
                        _exporter.AddSlideCount(1, 1);
                    }

                }
                _ppPresentation.AddLegend(_exporter);
                _ppPresentation.AddViewSummary(_exporter);
            }

        }
    }
}
