/*
 * Places an image that was already rendered from a presentation object onto a single slide, fitted
 * to the content placeholder. A null image produces a no-data slide instead. Otherwise the image
 * is added either as a metafile file or as a raster image. It is then put in a picture frame sized
 * from its on-screen millimetre size, followed by titles, legend and view summary.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Aspose.Slides;
using Aspose.Slides.Export;
using QuanoLix;

namespace PrideRen.PowerPoint
{
    public class PresentationObjectImagePPPresentation : AsposeSlidePresentation
    {
        private readonly Image _image;

        public PresentationObjectImagePPPresentation(Image anImage, AlfaPresentationObject anObject, string aTitle, string aSubTitle, AlfaViewSummaryItemArray aViewSummary)
              : base(anObject, aTitle, aSubTitle, aViewSummary)
        {
            _image = anImage;
            // The picture is always scaled to the content placeholder for this kind of slide.
            bFitToPlaceholder = true;
        }

        public override void Insert(AsposeSlideExporter anExp)
        {
            IPresentation pres = anExp.Presentation;
            ISlide slide = anExp.CurrSlide;
            SizeF orgSize = anExp.OrgSlideSize;
            String outPath = anExp.OutputPath;
            SetSlideInfo(anExp);
            Point slideStartNumber = new Point(0, anExp.SlideCount.Height);
            var slideDict = anExp.SlideDict;
            if (_image == null)
            {
                ISlide noDataSlide = CreateNoDataSlide(anExp);
                slideDict.Add(new Tuple<int, int>(slideStartNumber.X, slideStartNumber.Y), noDataSlide);
                // Adds 0 horizontal and 1 vertical to the exporter's slide count, the same as the
                // image path below.
                anExp.AddSlideCount(0, 1);
                return;
            }

            //get the size of the image on the screen in mm
            Size imageSize = new Size(
                (int)AlfaDiagram.ConvertToMillimeter(_image.Width, AlfaDiagramFormatSizeUnit.Pixel),
                (int)AlfaDiagram.ConvertToMillimeter(_image.Height, AlfaDiagramFormatSizeUnit.Pixel));

            IPPImage ppImage = null;

            // Metafiles go through AddMetafileImageFile with the output path. Other images are
            // added directly to the presentation's image collection.
            if (_image is Metafile metafile)
            {
                ppImage = AddMetafileImageFile(pres, outPath, metafile);
            }
            else
            {
                ppImage = pres.Images.AddImage(_image);
            }
            if (slide == null) { slide = anExp.PrepareNextSlide(); }
            slideDict.Add(new Tuple<int, int>(slideStartNumber.X, slideStartNumber.Y), slide);

            AddTitles(anExp, slide);
            // The pixel size was truncated to whole millimetres above, and it is converted to
            // points here for the frame size.
            SizeF sldSize = new SizeF(
                MillimeterToPoint(imageSize.Width),
                MillimeterToPoint(imageSize.Height));
            anExp.AddPictureFrame(slide, anExp.ContentRectangle, sldSize, ppImage, bFitToPlaceholder);
            anExp.RemovePlaceholderShapes(slide);
            anExp.AddSlideCount(0, 1);
            AddLegend(anExp);
            AddViewSummary(anExp);
        }


    }
}
