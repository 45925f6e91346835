using System;
using System.Drawing;
using Aspose.Slides;
using QuanoLix;
using AlfaCore;

namespace PrideRen.PowerPoint
{
    /// <summary>
    /// Slides of an already rendered diagram picture: one slide with the description as title and
    /// the picture fitted into the content area, then the legend picture and the view summary on
    /// slides of their own. Inferred from AlfaPresentationDiagramExport, which passes the
    /// description, the metafile, the legend image and the summary items and calls Export.
    /// </summary>
    public class PowerPointExporter : AsposeSlidePresentation
    {
        #region Fields
        Image image;
        Image legendImage;
        #endregion

        #region Constructor
        public PowerPointExporter(string aDescription, Image anImage, Image aLegendImage, AlfaViewSummaryItemArray aViewSummary)
            : base(null, aDescription, "", aViewSummary)
        {
            image = anImage;
            legendImage = aLegendImage;
        }
        #endregion

        #region Insert
        /// <summary>
        /// The picture slide (a "no data" slide without a picture), the legend slide when there is
        /// a legend image, and the view summary slide, each in the next grid row.
        /// </summary>
        public override void Insert(AsposeSlideExporter anExp)
        {
            SetSlideInfo(anExp);
            if (image == null)
            {
                ISlide noDataSlide = CreateNoDataSlide(anExp);
                anExp.SlideDict.Add(new Tuple<int, int>(0, anExp.SlideCount.Height), noDataSlide);
                anExp.AddSlideCount(1, 1);
            }
            else
            {
                AddImageSlide(anExp, image);
            }

            if (legendImage != null)
            {
                AddImageSlide(anExp, legendImage);
            }

            AddViewSummary(anExp);
        }

        void AddImageSlide(AsposeSlideExporter anExp, Image anImage)
        {
            ISlide slide = anExp.CurrSlide ?? anExp.PrepareNextSlide();
            anExp.SlideDict.Add(new Tuple<int, int>(0, anExp.SlideCount.Height), slide);
            AddTitles(anExp, slide);
            RectangleF rect = anExp.ContentRectangle;
            AddImage(slide, anImage, rect.X, rect.Y, rect.Width, rect.Height);
            anExp.RemovePlaceholderShapes(slide);
            anExp.AddSlideCount(1, 1);
        }
        #endregion
    }
}
