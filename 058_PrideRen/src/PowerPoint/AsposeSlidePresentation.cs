using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using Aspose.Slides;
using QuanoLix;
using AlfaCore;

namespace PrideRen.PowerPoint
{
    /// <summary>
    /// Base of the slide presentations of one presentation object: it owns the titles, the view
    /// summary and the legend, and the helpers shared by the *PPPresentation classes. With no
    /// presentation object, Insert fills one slide with the exporter's shape values only.
    /// </summary>
    public class AsposeSlidePresentation
    {
        #region Font attributes
        /// <summary>
        /// Font of one kind of text on the slides: family name and size in points.
        /// </summary>
        public class FontAttributes
        {
            public FontAttributes(string aName, float aSize, bool bBold)
            {
                Name = aName;
                Size = aSize;
                Bold = bBold;
            }

            public string Name { get; set; }

            public float Size { get; set; }

            public bool Bold { get; set; }
        }
        #endregion

        #region Fields
        protected AlfaPresentationObject presObject;
        protected string title;
        protected string subTitle;
        protected AlfaViewSummaryItemArray viewSummary;

        /// <summary>
        /// Renders the object as a metafile (vector) rather than as a bitmap; the exporter's
        /// metafile options override it at insert time.
        /// </summary>
        protected bool bRenderAsMetafile;

        /// <summary>
        /// Scales the whole content into the content area instead of slicing it into pages of
        /// natural size.
        /// </summary>
        protected bool bFitToPlaceholder;

        /// <summary>
        /// Exporter that the current Insert works on; set by SetSlideInfo.
        /// </summary>
        AsposeSlideExporter exporter;

        FontAttributes titleAttr = new FontAttributes("Arial", 24f, true);
        FontAttributes subTitleAttr = new FontAttributes("Arial", 16f, false);
        FontAttributes footerAttr = new FontAttributes("Arial", 9f, false);
        FontAttributes textAttr = new FontAttributes("Arial", 12f, false);

        const float PointsPerInch = 72f;
        const float PixelsPerInch = 96f;
        const float MillimetersPerInch = 25.4f;
        const float NavigationButtonSize = 14f;
        #endregion

        #region Constructor
        public AsposeSlidePresentation(AlfaPresentationObject anObject, string aTitle, string aSubTitle, AlfaViewSummaryItemArray aViewSummary)
        {
            presObject = anObject;
            title = aTitle ?? "";
            subTitle = aSubTitle ?? "";
            viewSummary = aViewSummary;
        }

        public AsposeSlidePresentation(AlfaPresentationObject anObject)
            : this(anObject, "", "", null)
        {
        }
        #endregion

        #region Public properties
        public virtual AlfaPresentationObject PresentationObject
        {
            get { return presObject; }
        }

        public bool FitToPlaceholder
        {
            get { return bFitToPlaceholder; }
            set { bFitToPlaceholder = value; }
        }

        public FontAttributes TitleAttr
        {
            get { return titleAttr; }
        }

        public FontAttributes SubTitleAttr
        {
            get { return subTitleAttr; }
        }

        public FontAttributes FooterAttr
        {
            get { return footerAttr; }
        }

        public FontAttributes TextAttr
        {
            get { return textAttr; }
        }
        #endregion

        #region Unit conversion
        /// <summary>
        /// Screen pixels (96 per inch) to points (72 per inch): 96 px give 72 pt.
        /// </summary>
        public static float PixelToPoint(double aPixels)
        {
            return (float)(aPixels * PointsPerInch / PixelsPerInch);
        }

        public static float PointToPixel(double aPoints)
        {
            return (float)(aPoints * PixelsPerInch / PointsPerInch);
        }

        /// <summary>
        /// 25.4 mm give 72 pt.
        /// </summary>
        public static float MillimeterToPoint(double aMillimeters)
        {
            return (float)(aMillimeters * PointsPerInch / MillimetersPerInch);
        }

        /// <summary>
        /// Slide size in points of an export format; the native and unknown formats give the size
        /// of a new presentation.
        /// </summary>
        public static SizeF GetSlideSize(PowerPointExportFormat aFormat)
        {
            switch (aFormat)
            {
                case PowerPointExportFormat.Widescreen_16x9:
                    return new SizeF(960f, 540f);
                case PowerPointExportFormat.WidescreenX4:
                    return new SizeF(720f, 450f);
                case PowerPointExportFormat.Standard_4x3:
                    return new SizeF(720f, 540f);
                default:
                    return new Aspose.Slides.SlideSize().Size;
            }
        }
        #endregion

        #region Export, Insert
        /// <summary>
        /// Writes this object alone into a new pptx file, with navigation buttons and slide
        /// numbers.
        /// </summary>
        public void Export(string aFileName)
        {
            using (AsposeSlideExporter exp = AsposeSlideExporter.CreateDefault())
            {
                exp.OutputPath = Path.GetDirectoryName(Path.GetFullPath(aFileName));
                exp.SetMetafileOptions(exp.OutputPath);
                Insert(exp);
                AddNavigationButtons(exp);
                AddSlideNumbers(exp);
                exp.Save(aFileName);
            }
        }

        /// <summary>
        /// Without an object of its own: one slide of the current layout, filled with the
        /// exporter's shape values, in the next free grid row.
        /// </summary>
        public virtual void Insert(AsposeSlideExporter anExp)
        {
            SetSlideInfo(anExp);
            ISlide slide = anExp.CurrSlide ?? anExp.PrepareNextSlide();
            anExp.SlideDict.Add(new Tuple<int, int>(0, anExp.SlideCount.Height), slide);
            AddTitles(anExp, slide);
            anExp.RemovePlaceholderShapes(slide);
            anExp.AddSlideCount(1, 1);
        }

        public virtual Task InsertAsync(AsposeSlideExporter anExp)
        {
            Insert(anExp);
            return Task.CompletedTask;
        }
        #endregion

        #region Slide building
        /// <summary>
        /// Binds this presentation to the exporter and lets it compute the title and content areas;
        /// the title rows are reserved only for the titles this presentation has.
        /// </summary>
        protected void SetSlideInfo(AsposeSlideExporter anExp)
        {
            exporter = anExp;
            anExp.SetSlideInfo(title.Length > 0, subTitle.Length > 0);
        }

        /// <summary>
        /// Writes the exporter's shape values, then the title and subtitle in their areas. On a
        /// custom layout the titles come only from the shape values.
        /// </summary>
        protected void AddTitles(AsposeSlideExporter anExp, ISlide aSlide)
        {
            anExp.FillShapeValues(aSlide);
            if (anExp.IsCustomLayout)
                return;

            if (title.Length > 0)
            {
                AddTextBox(aSlide, anExp.TitleRectangle, title, titleAttr, TextAlignment.Left);
            }
            if (subTitle.Length > 0)
            {
                AddTextBox(aSlide, anExp.SubTitleRectangle, subTitle, subTitleAttr, TextAlignment.Left);
            }
        }

        /// <summary>
        /// One slide with the titles and a framed "no data" text in the content area.
        /// </summary>
        protected ISlide CreateNoDataSlide(AsposeSlideExporter anExp)
        {
            ISlide slide = anExp.CurrSlide ?? anExp.PrepareNextSlide();
            AddTitles(anExp, slide);
            RectangleF rect = anExp.ContentRectangle;
            IAutoShape shape = AddTextBox(slide, rect, Tr.Translate("No data provided..."), textAttr, TextAlignment.Center);
            shape.TextFrame.TextFrameFormat.AnchoringType = TextAnchorType.Center;
            shape.LineFormat.FillFormat.FillType = FillType.Solid;
            shape.LineFormat.FillFormat.SolidFillColor.Color = Color.Black;
            shape.LineFormat.Width = 2;
            anExp.RemovePlaceholderShapes(slide);
            return slide;
        }

        /// <summary>
        /// Adds the image to the presentation and places it in the box, shrunk to fit with its
        /// aspect ratio kept and centred.
        /// </summary>
        protected IPictureFrame AddImage(ISlide aSlide, Image anImage, float x, float y, float aWidth, float aHeight)
        {
            IPPImage ppImage = exporter.Presentation.Images.AddImage(anImage);
            SizeF imageSize = new SizeF(PixelToPoint(anImage.Width), PixelToPoint(anImage.Height));
            return exporter.AddPictureFrame(aSlide, new RectangleF(x, y, aWidth, aHeight), imageSize, ppImage, false);
        }

        /// <summary>
        /// The slide images are stored as png, so the metafile is drawn at twice the screen
        /// resolution and added as that bitmap.
        /// </summary>
        protected IPPImage AddMetafileImageFile(IPresentation aPres, string anOutputPath, Metafile aMetafile)
        {
            const int scale = 2;
            int w = Math.Max(1, aMetafile.Width * scale);
            int h = Math.Max(1, aMetafile.Height * scale);
            using (Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                bmp.SetResolution(PixelsPerInch * scale, PixelsPerInch * scale);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(aMetafile, new Rectangle(0, 0, w, h));
                }
                return aPres.Images.AddImage(bmp);
            }
        }

        /// <summary>
        /// Legend of the presentation object on a slide of its own, in the next grid row.
        /// </summary>
        protected void AddLegend(AsposeSlideExporter anExp)
        {
            AlfaPresentationObject po = PresentationObject;
            if (po == null || po.Legend == null || po.Legend.IsEmpty)
                return;

            AlfaPOImage legendImage = new POLegendConverter(po.Legend, po.ModelSource).GetBitmap();
            if (legendImage == null || legendImage.Image == null)
                return;

            ISlide slide = anExp.PrepareNextSlide();
            anExp.SlideDict.Add(new Tuple<int, int>(0, anExp.SlideCount.Height), slide);
            AddTitles(anExp, slide);
            RectangleF rect = anExp.ContentRectangle;
            AddImage(slide, legendImage.Image, rect.X, rect.Y, rect.Width, rect.Height);
            legendImage.Image.Dispose();
            anExp.RemovePlaceholderShapes(slide);
            anExp.AddSlideCount(1, 1);
        }

        /// <summary>
        /// "Filter Summary" table on a slide of its own: an item with children spans both columns
        /// with its caption, other items show caption and value ("&amp;nbsp" captions span with the
        /// value).
        /// </summary>
        protected void AddViewSummary(AsposeSlideExporter anExp)
        {
            if (viewSummary == null || viewSummary.Count == 0)
                return;

            ISlide slide = anExp.PrepareNextSlide();
            anExp.SlideDict.Add(new Tuple<int, int>(0, anExp.SlideCount.Height), slide);
            AddTitles(anExp, slide);

            RectangleF rect = anExp.ContentRectangle;
            double rowHeight = textAttr.Size * 2;
            double[] widths = new double[] { rect.Width * 0.4, rect.Width * 0.6 };
            double[] heights = new double[viewSummary.Count + 1];
            for (int i = 0; i < heights.Length; i++)
                heights[i] = rowHeight;

            ITable tbl = slide.Shapes.AddTable(rect.X, rect.Y, widths, heights);
            var bold = new DsInfoBase.FontStyleInfo();
            bold.Bold = true;
            var plain = new DsInfoBase.FontStyleInfo();

            tbl.MergeCells(tbl[0, 0], tbl[1, 0], false);
            tbl[0, 0].TextFrame.Text = Tr.Translate("Filter Summary");
            SetTextAttributes(tbl[0, 0].TextFrame, bold, TextAlignment.Left, Color.Black, textAttr.Size);

            for (int i = 0; i < viewSummary.Count; i++)
            {
                int row = i + 1;
                AlfaViewSummaryItem item = viewSummary[i];
                if (!item.IsEmpty)
                {
                    tbl.MergeCells(tbl[0, row], tbl[1, row], false);
                    tbl[0, row].TextFrame.Text = Tr.TranslateMM(item.Caption);
                    SetTextAttributes(tbl[0, row].TextFrame, plain, TextAlignment.Left, Color.Black, textAttr.Size);
                }
                else if (item.Caption != "&nbsp")
                {
                    tbl[0, row].TextFrame.Text = Tr.TranslateMM(item.Caption);
                    SetTextAttributes(tbl[0, row].TextFrame, plain, TextAlignment.Left, Color.Black, textAttr.Size);
                    tbl[1, row].TextFrame.Text = item.Value;
                    SetTextAttributes(tbl[1, row].TextFrame, plain, TextAlignment.Left, Color.Black, textAttr.Size);
                }
                else
                {
                    tbl.MergeCells(tbl[0, row], tbl[1, row], false);
                    tbl[0, row].TextFrame.Text = item.Value;
                    SetTextAttributes(tbl[0, row].TextFrame, plain, TextAlignment.Left, Color.Black, textAttr.Size);
                }
            }

            anExp.RemovePlaceholderShapes(slide);
            anExp.AddSlideCount(1, 1);
        }

        /// <summary>
        /// Applies alignment, font family (the text attribute's), size, style and colour to every
        /// paragraph and portion of the frame.
        /// </summary>
        protected void SetTextAttributes(ITextFrame aFrame, DsInfoBase.FontStyleInfo aFontStyle, TextAlignment aTextAlignment, Color aColor, float aFontHeight)
        {
            foreach (IParagraph para in aFrame.Paragraphs)
            {
                para.ParagraphFormat.Alignment = aTextAlignment;
                foreach (IPortion portion in para.Portions)
                {
                    IPortionFormat pf = portion.PortionFormat;
                    pf.FontHeight = aFontHeight;
                    pf.LatinFont = new FontData(textAttr.Name);
                    pf.FontBold = aFontStyle != null && aFontStyle.Bold ? NullableBool.True : NullableBool.False;
                    pf.FontItalic = aFontStyle != null && aFontStyle.Italic ? NullableBool.True : NullableBool.False;
                    pf.FillFormat.FillType = FillType.Solid;
                    pf.FillFormat.SolidFillColor.Color = aColor;
                }
            }
        }

        IAutoShape AddTextBox(ISlide aSlide, RectangleF aRect, string aText, FontAttributes anAttr, TextAlignment anAlignment)
        {
            IAutoShape shape = aSlide.Shapes.AddAutoShape(ShapeType.Rectangle, aRect.X, aRect.Y, aRect.Width, aRect.Height);
            shape.FillFormat.FillType = FillType.NoFill;
            shape.LineFormat.FillFormat.FillType = FillType.NoFill;
            shape.AddTextFrame(aText);
            foreach (IParagraph para in shape.TextFrame.Paragraphs)
            {
                para.ParagraphFormat.Alignment = anAlignment;
                foreach (IPortion portion in para.Portions)
                {
                    IPortionFormat pf = portion.PortionFormat;
                    pf.FontHeight = anAttr.Size;
                    pf.LatinFont = new FontData(anAttr.Name);
                    pf.FontBold = anAttr.Bold ? NullableBool.True : NullableBool.False;
                    pf.FillFormat.FillType = FillType.Solid;
                    pf.FillFormat.SolidFillColor.Color = Color.Black;
                }
            }
            return shape;
        }
        #endregion

        #region Whole deck
        /// <summary>
        /// On every slide of the exporter's grid, arrow buttons that jump to the neighbouring
        /// slides left, right, up and down, where there are any.
        /// </summary>
        public void AddNavigationButtons(AsposeSlideExporter anExp)
        {
            Dictionary<Tuple<int, int>, ISlide> dict = anExp.SlideDict;
            SizeF size = anExp.Presentation.SlideSize.Size;
            float s = NavigationButtonSize;
            float right = size.Width - 2 * s;
            float bottom = size.Height - 2 * s;

            foreach (KeyValuePair<Tuple<int, int>, ISlide> entry in dict)
            {
                int x = entry.Key.Item1;
                int y = entry.Key.Item2;
                ISlide slide = entry.Value;
                AddNavigationButton(dict, slide, x - 1, y, "<", right - 2 * s, bottom - s);
                AddNavigationButton(dict, slide, x + 1, y, ">", right, bottom - s);
                AddNavigationButton(dict, slide, x, y - 1, "^", right - s, bottom - 2 * s);
                AddNavigationButton(dict, slide, x, y + 1, "v", right - s, bottom);
            }
        }

        void AddNavigationButton(Dictionary<Tuple<int, int>, ISlide> aDict, ISlide aSlide, int x, int y, string aText, float aLeft, float aTop)
        {
            ISlide target;
            if (!aDict.TryGetValue(new Tuple<int, int>(x, y), out target) || target == aSlide)
                return;

            IAutoShape btn = aSlide.Shapes.AddAutoShape(ShapeType.Rectangle, aLeft, aTop, NavigationButtonSize, NavigationButtonSize);
            btn.FillFormat.FillType = FillType.Solid;
            btn.FillFormat.SolidFillColor.Color = Color.WhiteSmoke;
            btn.LineFormat.FillFormat.FillType = FillType.Solid;
            btn.LineFormat.FillFormat.SolidFillColor.Color = Color.Gray;
            btn.AddTextFrame(aText);
            var tf = btn.TextFrame.TextFrameFormat;
            tf.MarginLeft = tf.MarginRight = tf.MarginTop = tf.MarginBottom = 0;
            tf.AnchoringType = TextAnchorType.Center;
            var para = btn.TextFrame.Paragraphs[0];
            para.ParagraphFormat.Alignment = TextAlignment.Center;
            para.Portions[0].PortionFormat.FontHeight = NavigationButtonSize * 0.6f;
            btn.HyperlinkClick = new Hyperlink(target);
        }

        /// <summary>
        /// The slide's number centred at the foot of every slide.
        /// </summary>
        public void AddSlideNumbers(AsposeSlideExporter anExp)
        {
            foreach (ISlide slide in anExp.Presentation.Slides)
            {
                AddTextBox(slide, anExp.FooterRectangle, slide.SlideNumber.ToString(), footerAttr, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Left and right footer texts at the foot of every slide; empty texts add nothing.
        /// </summary>
        public void AddFooterTexts(AsposeSlideExporter anExp, string aLeftText, string aRightText)
        {
            foreach (ISlide slide in anExp.Presentation.Slides)
            {
                if (!string.IsNullOrEmpty(aLeftText))
                    AddTextBox(slide, anExp.FooterRectangle, aLeftText, footerAttr, TextAlignment.Left);
                if (!string.IsNullOrEmpty(aRightText))
                    AddTextBox(slide, anExp.FooterRectangle, aRightText, footerAttr, TextAlignment.Right);
            }
        }
        #endregion
    }
}
