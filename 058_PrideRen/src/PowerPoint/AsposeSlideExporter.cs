using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Aspose.Slides;
using Aspose.Slides.Export;
using QuanoLix;
using AlfaCore;

namespace PrideRen.PowerPoint
{
    /// <summary>
    /// One pptx deck being built: the presentation, the layout new slides are made from, the slide
    /// areas (titles, content, footer) and the grid of slides that the presentation objects fill.
    /// The grid is keyed by (column, row); every object starts in the next free row.
    /// </summary>
    public class AsposeSlideExporter : IDisposable, AlfaCore.AlfaBinaryExport.IDocumentExporter
    {
        #region Fields
        IPresentation presentation;
        ILayoutSlide layoutSlide;
        /// <summary>
        /// Slide prepared for the next object (by SetLayoutSlide); taken once it is in the grid.
        /// </summary>
        ISlide currSlide;

        Dictionary<Tuple<int, int>, ISlide> slideDict = new Dictionary<Tuple<int, int>, ISlide>();
        Dictionary<string, object> shapeValueDict = new Dictionary<string, object>();
        Size slideCount = Size.Empty;

        RectangleF titleRect;
        RectangleF subTitleRect;
        RectangleF contentRect;
        RectangleF footerRect;

        /// <summary>
        /// Slide size the layout shapes are placed for; AlignDefaultLayout scales them from it.
        /// </summary>
        SizeF layoutSize;

        ImageConverterBase.MetafileOptions mfOptions = new ImageConverterBase.MetafileOptions();

        const float Margin = 20f;
        const float TitleHeight = 40f;
        const float SubTitleHeight = 26f;
        const float FooterHeight = 20f;
        const float Gap = 6f;
        #endregion

        #region Constructor, Dispose
        public AsposeSlideExporter()
        {
            presentation = new Presentation();
            layoutSlide = presentation.LayoutSlides[0];
            layoutSize = presentation.SlideSize.Size;
            OrgSlideSize = layoutSize;
            ContentShape = "";
            OutputPath = "";
        }

        /// <summary>
        /// A new deck of the default size with the blank layout, its areas computed.
        /// </summary>
        public static AsposeSlideExporter CreateDefault()
        {
            AsposeSlideExporter exp = new AsposeSlideExporter();
            exp.SetSlideInfo();
            return exp;
        }

        public void Dispose()
        {
            if (presentation != null)
            {
                presentation.Dispose();
                presentation = null;
            }
        }
        #endregion

        #region Properties
        public IPresentation Presentation
        {
            get { return presentation; }
        }

        public ILayoutSlide LayoutSlide
        {
            get { return layoutSlide; }
        }

        /// <summary>
        /// The prepared slide no object has taken yet, or null: then objects call
        /// PrepareNextSlide.
        /// </summary>
        public ISlide CurrSlide
        {
            get
            {
                if (currSlide != null && slideDict.ContainsValue(currSlide))
                    currSlide = null;
                return currSlide;
            }
        }

        public Dictionary<Tuple<int, int>, ISlide> SlideDict
        {
            get { return slideDict; }
        }

        /// <summary>
        /// Width: the most grid columns any object used; Height: the grid rows used so far.
        /// </summary>
        public Size SlideCount
        {
            get { return slideCount; }
        }

        /// <summary>
        /// Slide size that was asked for, before it was applied to the deck.
        /// </summary>
        public SizeF OrgSlideSize { get; set; }

        public string OutputPath { get; set; }

        public ImageConverterBase.MetafileOptions MFOptions
        {
            get { return mfOptions; }
            set { mfOptions = value; }
        }

        /// <summary>
        /// The deck comes from a template: titles go only into the mapped layout shapes.
        /// </summary>
        public bool IsCustomLayout { get; set; }

        /// <summary>
        /// Name of the layout shape whose area takes the content; empty for the computed area.
        /// </summary>
        public string ContentShape { get; set; }

        /// <summary>
        /// Values for layout shapes by shape name: strings and images.
        /// </summary>
        public Dictionary<string, object> ShapeValueDict
        {
            get { return shapeValueDict; }
            set { shapeValueDict = value ?? new Dictionary<string, object>(); }
        }

        public string TemplateGuid { get; private set; }

        public RectangleF TitleRectangle
        {
            get { return titleRect; }
        }

        public RectangleF SubTitleRectangle
        {
            get { return subTitleRect; }
        }

        public RectangleF ContentRectangle
        {
            get { return contentRect; }
        }

        public RectangleF FooterRectangle
        {
            get { return footerRect; }
        }

        public SizeF ContentSize
        {
            get { return contentRect.Size; }
        }

        public PointF ContentStart
        {
            get { return contentRect.Location; }
        }
        #endregion

        #region Setup
        public void SetTemplateGuid(string aTemplateGuid)
        {
            TemplateGuid = aTemplateGuid;
        }

        /// <summary>
        /// Metafiles are rendered only when the output folder exists.
        /// </summary>
        public void SetMetafileOptions(string anOutputPath)
        {
            mfOptions = new ImageConverterBase.MetafileOptions();
            mfOptions.Enabled = !string.IsNullOrEmpty(anOutputPath) && Directory.Exists(anOutputPath);
        }

        public void SetSlideSize(SizeF aSize)
        {
            presentation.SlideSize.SetSize(aSize.Width, aSize.Height);
        }

        /// <summary>
        /// Scales the shapes of every layout from the size they were placed for to the current
        /// slide size.
        /// </summary>
        public void AlignDefaultLayout()
        {
            SizeF size = presentation.SlideSize.Size;
            if (layoutSize.Width > 0 && layoutSize.Height > 0 && size != layoutSize)
            {
                float sx = size.Width / layoutSize.Width;
                float sy = size.Height / layoutSize.Height;
                foreach (ILayoutSlide layout in presentation.LayoutSlides)
                {
                    foreach (IShape shape in layout.Shapes)
                    {
                        shape.X *= sx;
                        shape.Y *= sy;
                        shape.Width *= sx;
                        shape.Height *= sy;
                    }
                }
            }
            layoutSize = size;
        }

        /// <summary>
        /// Makes the named layout the one new slides use and prepares a slide of it for the next
        /// object.
        /// </summary>
        public void SetLayoutSlide(string aLayoutName)
        {
            ILayoutSlide layout = presentation.LayoutSlides.FirstOrDefault(l => l.Name == aLayoutName);
            if (layout == null)
                throw new ArgumentException("Layout slide not found: " + aLayoutName, "aLayoutName");
            layoutSlide = layout;
            currSlide = presentation.Slides.AddEmptySlide(layout);
        }

        /// <summary>
        /// Computes the title, subtitle, content and footer areas of the current slide size. The
        /// title rows are left out when there is no title; a named content shape of the layout
        /// gives the content area itself.
        /// </summary>
        public void SetSlideInfo(bool bTitle = true, bool bSubTitle = true)
        {
            SizeF size = presentation.SlideSize.Size;
            float width = size.Width - 2 * Margin;
            float top = Margin;

            titleRect = new RectangleF(Margin, top, width, TitleHeight);
            if (bTitle)
                top += TitleHeight;
            subTitleRect = new RectangleF(Margin, top, width, SubTitleHeight);
            if (bSubTitle)
                top += SubTitleHeight;
            if (bTitle || bSubTitle)
                top += Gap;

            footerRect = new RectangleF(Margin, size.Height - Margin - FooterHeight, width, FooterHeight);
            contentRect = new RectangleF(Margin, top, width, Math.Max(1f, footerRect.Top - Gap - top));

            IShape content = FindLayoutShape(ContentShape);
            if (content != null)
            {
                contentRect = new RectangleF(content.X, content.Y, content.Width, content.Height);
            }
        }
        #endregion

        #region Slides
        public ISlide PrepareNextSlide()
        {
            return presentation.Slides.AddEmptySlide(layoutSlide);
        }

        /// <summary>
        /// Grid rows grow by aVerCount; the column count keeps the widest object.
        /// </summary>
        public void AddSlideCount(int aHorCount, int aVerCount)
        {
            slideCount = new Size(Math.Max(slideCount.Width, aHorCount), slideCount.Height + aVerCount);
        }

        /// <summary>
        /// Removes the text shapes of layout shape names that stayed empty, so no empty
        /// placeholder box remains on the slide.
        /// </summary>
        public void RemovePlaceholderShapes(ISlide aSlide)
        {
            ILayoutSlide layout = aSlide.LayoutSlide;
            if (layout == null)
                return;
            HashSet<string> names = new HashSet<string>(layout.Shapes.Select(s => s.Name));
            List<IShape> empty = aSlide.Shapes
                .Where(s => names.Contains(s.Name) && s is IAutoShape && (((IAutoShape)s).TextFrame == null || ((IAutoShape)s).TextFrame.Text.Length == 0))
                .ToList();
            foreach (IShape shape in empty)
                aSlide.Shapes.Remove(shape);
        }

        /// <summary>
        /// Places the picture in the area: fitted (up or down) and centred when bFit, otherwise at
        /// its own size, shrunk only when larger than the area, at the area's top left.
        /// </summary>
        public IPictureFrame AddPictureFrame(ISlide aSlide, RectangleF anArea, SizeF anImageSize, IPPImage anImage, bool bFit)
        {
            float w = anImageSize.Width;
            float h = anImageSize.Height;
            if (w <= 0 || h <= 0)
            {
                w = anArea.Width;
                h = anArea.Height;
            }
            float scale = Math.Min(anArea.Width / w, anArea.Height / h);
            if (!bFit)
                scale = Math.Min(1f, scale);
            w *= scale;
            h *= scale;

            float x = anArea.X;
            float y = anArea.Y;
            if (bFit)
            {
                x += (anArea.Width - w) / 2f;
                y += (anArea.Height - h) / 2f;
            }
            return aSlide.Shapes.AddPictureFrame(ShapeType.Rectangle, x, y, w, h, anImage);
        }

        /// <summary>
        /// Writes the shape values into the slide at the places of their layout shapes: strings as
        /// text boxes, images as fitted pictures. Names the layout lacks are skipped.
        /// </summary>
        public void FillShapeValues(ISlide aSlide)
        {
            ILayoutSlide layout = aSlide.LayoutSlide;
            if (layout == null)
                return;
            foreach (KeyValuePair<string, object> entry in shapeValueDict)
            {
                IShape place = layout.Shapes.FirstOrDefault(s => s.Name == entry.Key);
                if (place == null || entry.Key == ContentShape)
                    continue;
                RectangleF rect = new RectangleF(place.X, place.Y, place.Width, place.Height);
                if (entry.Value is string)
                {
                    IAutoShape shape = aSlide.Shapes.AddAutoShape(ShapeType.Rectangle, rect.X, rect.Y, rect.Width, rect.Height);
                    shape.Name = entry.Key;
                    shape.FillFormat.FillType = FillType.NoFill;
                    shape.LineFormat.FillFormat.FillType = FillType.NoFill;
                    shape.AddTextFrame((string)entry.Value);
                }
                else if (entry.Value is Image)
                {
                    Image img = (Image)entry.Value;
                    IPPImage ppImage = presentation.Images.AddImage(img);
                    SizeF imgSize = new SizeF(AsposeSlidePresentation.PixelToPoint(img.Width), AsposeSlidePresentation.PixelToPoint(img.Height));
                    IPictureFrame frame = AddPictureFrame(aSlide, rect, imgSize, ppImage, true);
                    frame.Name = entry.Key;
                }
            }
        }

        IShape FindLayoutShape(string aName)
        {
            if (string.IsNullOrEmpty(aName) || layoutSlide == null)
                return null;
            return layoutSlide.Shapes.FirstOrDefault(s => s.Name == aName);
        }

        public void Save(string aFileName)
        {
            presentation.Save(aFileName, SaveFormat.Pptx);
        }
        #endregion

        #region Open, append, clone
        /// <summary>
        /// Replaces the deck with the pptx file: its size, layouts and slides. The grid starts
        /// empty; the first layout is the one new slides use.
        /// </summary>
        public void OpenDocument(string aFileName)
        {
            using (FileStream fs = File.OpenRead(aFileName))
            {
                OpenDocument(fs);
            }
        }

        /// <summary>
        /// Replaces the deck with the pptx read from the stream (a template or a generated entry).
        /// </summary>
        public void OpenDocument(Stream aStream)
        {
            SetPresentation(new Presentation(aStream));
        }

        /// <summary>
        /// Appends copies of the slides of the other deck, each on this deck's layout of the same
        /// name (the current layout where this deck lacks it). Inferred from the callers, which
        /// merge generated entry decks into the master deck in order.
        /// </summary>
        public void AppendDocument(AsposeSlideExporter aDocument)
        {
            foreach (ISlide source in aDocument.Presentation.Slides)
            {
                string layoutName = source.LayoutSlide != null ? source.LayoutSlide.Name : null;
                ILayoutSlide layout = presentation.LayoutSlides.FirstOrDefault(l => l.Name == layoutName) ?? layoutSlide;
                ISlide slide = presentation.Slides.AddEmptySlide(layout);
                slide.Name = source.Name;
                foreach (IShape shape in source.Shapes)
                    slide.Shapes.AddClone(shape);
            }
        }

        /// <summary>
        /// A separate deck with copies of this one's layouts and slides and the same settings, so
        /// that filling it leaves this one (a shared template prototype) unchanged.
        /// </summary>
        public AsposeSlideExporter Clone()
        {
            Presentation copy = new Presentation();
            copy.SlideSize.SetSize(presentation.SlideSize.Size.Width, presentation.SlideSize.Size.Height);
            List<ILayoutSlide> defaultLayouts = copy.LayoutSlides.ToList();
            foreach (ILayoutSlide layout in presentation.LayoutSlides)
                copy.LayoutSlides.AddClone(layout);
            // The copy keeps only this deck's layouts, not the default one of a new deck.
            foreach (ILayoutSlide layout in defaultLayouts)
                copy.LayoutSlides.Remove(layout);

            AsposeSlideExporter exp = new AsposeSlideExporter();
            exp.SetPresentation(copy);
            ILayoutSlide current = copy.LayoutSlides.FirstOrDefault(l => l.Name == layoutSlide.Name);
            if (current != null)
                exp.layoutSlide = current;
            exp.AppendDocument(this);
            exp.OrgSlideSize = OrgSlideSize;
            exp.OutputPath = OutputPath;
            exp.mfOptions = mfOptions;
            exp.IsCustomLayout = IsCustomLayout;
            exp.ContentShape = ContentShape;
            exp.shapeValueDict = new Dictionary<string, object>(shapeValueDict);
            exp.TemplateGuid = TemplateGuid;
            exp.SetSlideInfo();
            return exp;
        }

        /// <summary>
        /// The layouts by name with their placeholder shapes by shape name (placeholder index and
        /// type), for mapping publication values onto template slides. The first layout of a name
        /// wins.
        /// </summary>
        public LayoutDictionary CreateLayoutInfo()
        {
            LayoutDictionary layouts = new LayoutDictionary();
            foreach (ILayoutSlide layout in presentation.LayoutSlides)
            {
                if (layouts.ContainsKey(layout.Name))
                    continue;
                ShapeDictionary shapes = new ShapeDictionary();
                foreach (IShape shape in layout.Shapes)
                {
                    if (shape.Placeholder != null && !shapes.ContainsKey(shape.Name))
                        shapes.Add(shape.Name, new Tuple<uint, PlaceholderType>(shape.Placeholder.Index, shape.Placeholder.Type));
                }
                layouts.Add(layout.Name, shapes);
            }
            return layouts;
        }

        void SetPresentation(IPresentation aPresentation)
        {
            if (presentation != null)
                presentation.Dispose();
            presentation = aPresentation;
            layoutSlide = presentation.LayoutSlides[0];
            layoutSize = presentation.SlideSize.Size;
            OrgSlideSize = layoutSize;
            currSlide = null;
            slideDict.Clear();
            slideCount = Size.Empty;
            SetSlideInfo();
        }
        #endregion
    }
}
