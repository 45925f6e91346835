/*
 * Represents one legend entry: a swatch, which may be a filled shape with a caption, an icon, a
 * stored image, a rendered presentation object or an SVG line sample, followed by a text label.
 * The item renders in two ways. CreateHtmlControls appends a swatch cell and a text cell to a
 * table row, while ComputeLayout and then Draw paint the same entry with GDI+. ComputeLayout must
 * run first because it fills the swatch, caption and text sizes and the width and height that Draw
 * reads. POLegendConverter runs that layout-then-draw sequence against a screen Graphics to
 * produce a metafile or bitmap of a whole legend, or the PNG or SVG markup for a single swatch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Threading;

using QuanoLix;
using QuanoLix.Utilities;
using StringExtensions = QuanoLix.Utilities.StringExtensions;

using AlfaCore;

using PrideRen.Html;

using static PrideRen.OutlineControl;
namespace PrideRen
{
    public partial class AlfaPOLegendItem : AlfaPOLegendBase
    {
        /// <summary>
        /// Picks the branch used by CreateHtmlControls, ComputeLayout and Draw; the public (text,
        /// color) constructor leaves it at the enum's default value.
        /// </summary>
        private AlfaPOLegendItemType type;
        /// <summary>
        /// Outline used by FillShape and DrawShape for the ShapeWithCaption and default swatches;
        /// anything not listed there is drawn as a rectangle.
        /// </summary>
        private AlfaMilestoneShape shape;
        private string caption = "";
        private string hint = "";
        private Font captionFont;
        private Color captionForeColor = Color.Black;
        private AlfaIconType iconType;
        /// <summary>
        /// Requested swatch size; a zero dimension means "not set", so ShapeWithCaption falls back
        /// to the measured caption and other types get a zero-sized swatch.
        /// </summary>
        private Size rectSize = Size.Empty;
        /// <summary>
        /// Computed swatch height, written only by ComputeLayout and read by Draw.
        /// </summary>
        private int rectHeight;
        /// <summary>
        /// Computed swatch width, written only by ComputeLayout; also exposed through
        /// CellRectWidth.
        /// </summary>
        private int rectWidth;
        private bool bDrawBorder = true;
        /// <summary>
        /// Color.Empty means "follow ForeColor", resolved by the BorderColor getter.
        /// </summary>
        private Color borderColor = Color.Empty;
        private int borderWidth = 1;
        /// <summary>
        /// Stored and exposed only through UnicodeChar; no rendering path here reads it.
        /// </summary>
        private string unicodeChar = "";
        /// <summary>
        /// Only consulted by the default HTML branch, where its Bold, Italic and Underline flags
        /// become ds_cell_* CSS classes on the swatch div.
        /// </summary>
        private AlfaCore.DsInfoBase.FontStyleInfo dsFontStyle = new AlfaCore.DsInfoBase.FontStyleInfo();

        /// <summary>
        /// Owned by the item: Dispose releases its Image and drops the reference.
        /// </summary>
        private AlfaPOImage poImage;
        /// <summary>
        /// Owned by the item and disposed with it; rendered as SVG text or as a bitmap depending on
        /// the legend's SvgRender flag.
        /// </summary>
        private AlfaPresentationObject pObject;
        /// <summary>
        /// Constructor used for items that belong to a group; the shape defaults to Rectangle,
        /// which is also what DrawShape and FillShape use for unknown shapes.
        /// </summary>
        internal AlfaPOLegendItem(AlfaPOLegendGroup aGroup, AlfaPOLegendItemType aType, AlfaMilestoneShape aShape = AlfaMilestoneShape.Rectangle)
            : base(aGroup)
        {
            type = aType;
            shape = aShape;
        }

        /// <summary>
        /// Lightweight constructor that sets only the inherited text and background color, leaving
        /// type, shape and sizes at their defaults.
        /// </summary>
        public AlfaPOLegendItem(string aText, Color aBackColor)
        {
            text = aText;
            backColor = aBackColor;
        }
        public AlfaPOLegendItemType Type { get { return type; } set { type = value; } }

        public AlfaMilestoneShape Shape { get { return shape; } set { shape = value; } }

        public string Caption { get { return caption; } set { caption = value; } }

        public string UnicodeChar { get { return unicodeChar; } set { unicodeChar = value; } }

        public string Hint { get { return hint; } set { hint = value; } }

        public Font CaptionFont
        {
            get
            {
                // Lazily builds a Regular-style copy of Font and caches it, so a later change to
                // Font is not reflected once the caption font exists; Dispose clears the cache and
                // the next read creates a fresh one.
                return captionFont ??= new Font(Font, FontStyle.Regular);
            }
            set { captionFont = value; }
        }

        /// <summary>
        /// The field starts as Black, so the fallback to ForeColor applies only after it has been
        /// set to Color.Empty.
        /// </summary>
        public Color CaptionForeColor { get { if (!captionForeColor.IsEmpty) { return captionForeColor; } return ForeColor; } set { captionForeColor = value; } }

        public AlfaIconType IconType { get { return iconType; } set { iconType = value; } }
        public Size RectangleSize { get { return rectSize; } set { rectSize = value; } }
        /// <summary>
        /// Width of the swatch column that Draw centers the swatch in and places the text after;
        /// defaults to 30 pixels.
        /// </summary>
        int colRectWidth = 30;
        /// <summary>
        /// Valid only after ComputeLayout has run, since rectWidth is computed there.
        /// </summary>
        internal int CellRectWidth { get { return rectWidth; } }

        internal int ColRectWidth { get { return colRectWidth; } set { colRectWidth = value; } }
        public bool DrawBorder { get { return bDrawBorder; } set { bDrawBorder = value; } }

        /// <summary>
        /// Resolves an unset (Empty) border color to ForeColor; RealBorderColor returns the raw
        /// value so callers can tell whether a color was set explicitly.
        /// </summary>
        public Color BorderColor { get { if (borderColor != Color.Empty) { return borderColor; } return ForeColor; } set { borderColor = value; } }
        public Color RealBorderColor { get { return borderColor; } }
        public int BorderWidth { get { return borderWidth; } set { borderWidth = value; } }

        public AlfaPOImage POImage { get => poImage; set => poImage = value; }
        public AlfaPresentationObject PObject { get => pObject; set => pObject = value; }
        public AlfaPOLegendArcItemDescr ArcItemDescr { get; set; }
        /// <summary>
        /// Releases everything the item owns: the cached caption font, the bitmap or metafile
        /// inside poImage, and the presentation object. Fields are nulled so a second call does
        /// nothing for them.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (captionFont != null)
            {
                captionFont.Dispose();
                captionFont = null;
            }

            if (poImage != null)
            {
                if (poImage.Image != null)
                {
                    poImage.Image.Dispose();
                }
                poImage = null;
            }

            if (pObject != null)
            {
                pObject.Dispose();
                pObject = null;
            }
        }

        public AlfaCore.DsInfoBase.FontStyleInfo DsFontStyle => dsFontStyle;
        /// <summary>
        /// Appends exactly two td cells to itemRow: a swatch cell whose markup depends on type,
        /// then a text cell carrying the item text and optional tooltip. GetLegend may return null,
        /// so the Icon and PObject branches treat a missing legend as non-SVG or skip rendering.
        /// </summary>
        internal void CreateHtmlControls(OutlineControl itemRow)
        {
            //item
            OutlineControl itemCol = new OutlineControl("td");
            itemRow.Controls.Add(itemCol);
            AlfaPOLegend parentLegendLocal = GetLegend();
            string captionCssClass;

            switch (type)
            {
                case AlfaPOLegendItemType.ShapeWithCaption:
                    itemCol.HorizontalAlign = HorizontalAlign.Center;
                    itemCol.VerticalAlign = VerticalAlign.Middle;

                    // Nested structure: the outer table fixes the cell size, the div clips
                    // anything that overflows it, and the inner 100% table centers the caption
                    // with the background, padding and border.
                    OutlineControl table = new OutlineControl("table");
                    table.Attributes["cellspacing"] = "0px";
                    table.Attributes["cellpadding"] = "0px";
                    // Fixed table layout is applied only when an explicit size exists, so a long
                    // caption cannot widen a sized swatch; without a size the table grows to its
                    // content.
                    if (!rectSize.IsEmpty)
                    {
                        table.Style["table-layout"] = "fixed";
                    }
                    itemCol.Controls.Add(table);

                    OutlineControl tr = new OutlineControl("tr");
                    table.Controls.Add(tr);

                    OutlineControl td = new OutlineControl("td");
                    tr.Controls.Add(td);

                    // Each dimension is applied only when positive, so a size of, for example,
                    // 40x0 fixes the width and leaves the height automatic.
                    if (rectSize.Width > 0)
                    {
                        td.WidthPx = rectSize.Width;
                    }
                    if (rectSize.Height > 0)
                    {
                        td.HeightPx = rectSize.Height;
                    }

                    OutlineControl div2 = new OutlineControl("div");
                    div2.Style.Add("overflow", "hidden");
                    div2.Style.Add("width", "100%");
                    div2.Style.Add("height", "100%");
                    td.Controls.Add(div2);

                    OutlineControl table3 = new OutlineControl("table");
                    table3.Style["border-collapse"] = "collapse";
                    div2.Controls.Add(table3);
                    table3.WidthPercent = 100;
                    table3.HeightPercent = 100;

                    OutlineControl tr3 = new OutlineControl("tr");
                    table3.Controls.Add(tr3);

                    OutlineControl td3 = new OutlineControl("td");
                    tr3.Controls.Add(td3);

                    td3.Style.Add("padding", padding.ToString());
                    td3.BackColor = BackgroundColor;
                    td3.ForeColor = CaptionForeColor;
                    td3.HorizontalAlign = HorizontalAlign.Center;
                    td3.VerticalAlign = VerticalAlign.Middle;
                    td3.Wrap = false;

                    if (bDrawBorder)
                    {
                        td3.BorderColor = BorderColor;
                        td3.BorderStyle = QuanoLix.BorderStyle.Solid;
                        td3.BorderWidth = borderWidth;
                    }

                    // When a CSS class is available the font is passed as null so the class
                    // supplies it; otherwise CaptionFont is written inline.
                    captionCssClass = GetCaptionHtmlClass();

                    if (!string.IsNullOrEmpty(captionCssClass))
                    {
                        td3.Attributes.Add("class", captionCssClass);
                        td3.Text = GetText(td3, null, caption);
                    }
                    else
                    {
                        td3.Text = GetText(td3, CaptionFont, caption);
                    }
                    break;
                case AlfaPOLegendItemType.Icon:
                    // The background color goes on the cell only when there is no legend or the
                    // legend is not rendered as SVG.
                    if (parentLegendLocal == null || !parentLegendLocal.SvgRender)
                    {
                        itemCol.BackColor = BackgroundColor;
                    }

                    itemCol.Attributes.Add("align", "center");
                    itemCol.Style.Add("padding", padding.ToString());
                    itemCol.Style.Add("vertical-align", "middle");
                    HtmlGenericControl imageControl = new HtmlGenericControl("image");
                    // The caption doubles as the icon name here, combined with the icon size to
                    // build the image source.
                    imageControl.Attributes["src"] = GetIconFileName(this.caption, this.iconType);
                    itemCol.Controls.Add(imageControl);

                    break;
                case AlfaPOLegendItemType.POImage:
                    itemCol.Attributes.Add("align", "center");
                    itemCol.Style.Add("padding", padding.ToString());
                    itemCol.Style.Add("vertical-align", "middle");
                    // Inline SVG markup is emitted only when both the image is SVG and the legend
                    // renders SVG; every other combination falls back to a saved bitmap referenced
                    // by src.
                    if (poImage.IsSvg && parentLegendLocal != null && parentLegendLocal.SvgRender)
                    {
                        // svg
                        OutlineControl divImage = new OutlineControl("div");
                        divImage.Style.Add("overflow", "hidden");
                        divImage.Style.Add("width", "100%");
                        divImage.Style.Add("height", "100%");
                        LiteralControl literalControl = new LiteralControl(poImage.SvgText);
                        divImage.Controls.Add(literalControl);

                        itemCol.Controls.Add(divImage);
                    }
                    else
                    {
                        itemCol.BackColor = BackgroundColor;
                        //bitmap
                        HtmlGenericControl imagePOControl = new HtmlGenericControl("image");
                        imagePOControl.Attributes["src"] = SaveImage(poImage);
                        itemCol.Controls.Add(imagePOControl);
                    }
                    break;
                case AlfaPOLegendItemType.PObject:
                    itemCol.Attributes.Add("align", "center");
                    itemCol.Style.Add("padding", padding.ToString());
                    itemCol.Style.Add("vertical-align", "middle");
                    // Without an object or a legend the cell keeps only its alignment and padding
                    // and shows nothing.
                    if (pObject != null && parentLegendLocal != null)
                    {
                        if (parentLegendLocal.SvgRender)
                        {
                            // The configured rectSize is passed as the target size, together with
                            // the legend's render settings.
                            string svgObject = pObject.GetSvgText(rectSize, parentLegendLocal.ImageRenderInfo, true);

                            OutlineControl divImageSvg = new OutlineControl("div");
                            divImageSvg.Style.Add("overflow", "hidden");
                            divImageSvg.Style.Add("width", "100%");
                            divImageSvg.Style.Add("height", "100%");
                            LiteralControl literalControlSvg = new LiteralControl(svgObject);
                            divImageSvg.Controls.Add(literalControlSvg);

                            itemCol.Controls.Add(divImageSvg);
                        }
                        else
                        {
                            itemCol.BackColor = BackgroundColor;
                            Image bitmapLocal = pObject.GetBitmap();
                            HtmlGenericControl poImager = new HtmlGenericControl("image");
                            poImager.Attributes["src"] = SaveImage(bitmapLocal);
                            itemCol.Controls.Add(poImager);
                        }
                    }
                    break;
                // Draws a fixed 50x22 SVG sample of a connector line with its dash style, width,
                // color and optional start and end markers.
                case AlfaPOLegendItemType.ArcImage:
                    itemCol.Style["text-align"] = "center";
                    itemCol.Style["vertical-align"] = "middle";
                    itemCol.Style["padding"] = "1px";
                    AlfaPOLegendArcItemDescr anAlfaPOLegendArcItemDescr = this.ArcItemDescr;
                    OutlineControl svg = new OutlineControl("svg");
                    itemCol.Controls.Add(svg);
                    // The SVG namespace lets the element render when inserted inline into HTML.
                    svg.Attributes["xmlns"] = "http://www.w3.org/2000/svg";
                    svg.Attributes["Width"] = 50.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    svg.Attributes["Height"] = 22.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    double deltaX = 0;
                    float w = anAlfaPOLegendArcItemDescr.Width;
                    double l2 = 0;
                    OutlineControl defs = new OutlineControl("defs");
                    svg.Controls.Add(defs);
                    // Marker ids get a process-wide sequence number so several arc items on one
                    // page do not collide on url(#id) references.
                    string starCapName = null;
                    if (anAlfaPOLegendArcItemDescr.StartCap.Style != AlfaLinkArrowStyle.None)
                    {
                        starCapName = "m_start" + nextMarkerId;
                        // The returned marker length is multiplied by the line width w, giving the
                        // horizontal room the start marker needs; the line begins that far in.
                        deltaX = SvgMarkers.AddMarkerDefinition(defs, anAlfaPOLegendArcItemDescr.StartCap.Style, true, starCapName, anAlfaPOLegendArcItemDescr.Color) * w;
                    }
                    string endCapName = null;
                    if (anAlfaPOLegendArcItemDescr.EndCap.Style != AlfaLinkArrowStyle.None)
                    {
                        endCapName = "m_end" + nextMarkerId;
                        l2 = SvgMarkers.AddMarkerDefinition(defs, anAlfaPOLegendArcItemDescr.EndCap.Style, false, endCapName, anAlfaPOLegendArcItemDescr.Color) * w;
                    }
                    // Vertical position of the line: 11 minus half the stroke width, for example
                    // width 2 gives y = 10.
                    double l3 = 11d - anAlfaPOLegendArcItemDescr.Width / 2f;
                    string yTxt = l3.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    // Minimum length needed for one full repetition of the dash pattern; the total
                    // with both markers must fit in the 50-pixel box.
                    double l = SvgLineStyleManager.GetMinimumSampleSize(anAlfaPOLegendArcItemDescr.DashStyle);
                    double l4 = l + deltaX + l2;
                    // Too long: every part is scaled by the same factor. For example, l = 40,
                    // deltaX = 10, l2 = 10 gives l4 = 60 and k = 0.833, so deltaX and l2 become
                    // 8.33 and l becomes 33.33.
                    if (l4 > 50)
                    {
                        double k = 50 / l4;
                        deltaX *= k;
                        l *= k;
                        l2 *= k;
                        l4 = 50;
                    }
                    else
                    {
                        // Fits: the line is stretched to fill the box between the markers. For
                        // example, deltaX = 6 and l2 = 6 give l = 38, a line from x 6 to 44.
                        l = 50 - deltaX - l2;
                    }
                    OutlineControl line = new OutlineControl("line");
                    svg.Controls.Add(line);
                    line.Attributes["x1"] = deltaX.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    line.Attributes["x2"] = (deltaX + l).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    // Both y values are the same so the sample is horizontal.
                    line.Attributes["y1"] = line.Attributes["y2"] = yTxt;
                    SvgLineStyleManager.SetDashStyle(line, anAlfaPOLegendArcItemDescr.DashStyle);
                    line.Attributes["stroke-width"] = anAlfaPOLegendArcItemDescr.Width.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    line.Attributes["stroke"] = AlfaColorTranslator.ToHtml(anAlfaPOLegendArcItemDescr.Color);
                    if (!StringExtensions.IsEmptyOrNull(starCapName))
                    {
                        line.Attributes["marker-start"] = "url(#" + starCapName + ")";
                    }
                    if (!StringExtensions.IsEmptyOrNull(endCapName))
                    {
                        line.Attributes["marker-end"] = "url(#" + endCapName + ")";
                    }
                    break;
                // Plain swatch: a div of exactly rectSize filled with the background color, with
                // optional font classes and border. A zero size gives an empty div.
                default:
                    itemCol.Attributes.Add("align", "center");
                    itemCol.Style.Add("padding", padding.ToString());

                    OutlineControl div = new OutlineControl("div");
                    itemCol.Controls.Add(div);
                    div.Style.Add("overflow", "hidden");
                    div.BackColor = BackgroundColor;
                    div.WidthPx = rectSize.Width;
                    div.HeightPx = rectSize.Height;

                    if (!dsFontStyle.IsEmpty)
                    {
                        if (dsFontStyle.Bold)
                        {
                            div.AddClass("ds_cell_bold");
                        }
                        if (dsFontStyle.Italic)
                        {
                            div.AddClass("ds_cell_italic");
                        }
                        if (dsFontStyle.Underline)
                        {
                            div.AddClass("ds_cell_underline");
                        }
                    }

                    if (bDrawBorder)
                    {
                        div.BorderColor = BorderColor;
                        div.BorderStyle = QuanoLix.BorderStyle.Solid;
                        div.BorderWidth = borderWidth;
                    }
                    break;
            }

            //text
            itemCol = new OutlineControl("td");
            itemRow.Controls.Add(itemCol);
            itemCol.ForeColor = ForeColor;
            itemCol.Attributes.Add("valign", "middle");
            itemCol.Wrap = false;
            // A hint becomes a native tooltip, and the help cursor signals that one exists.
            if (!string.IsNullOrEmpty(hint))
            {
                itemCol.ToolTip = hint;
                itemCol.Style["cursor"] = "help";
            }

            // The text cell uses the parent's padding, not this item's padding.
            itemCol.Style.Add("padding", parent.Padding.ToString());
            // Same rule as the caption: a CSS class replaces the inline font.
            string itemCssClass = GetItemHtmlClass();

            if (!string.IsNullOrEmpty(itemCssClass))
            {
                itemCol.Attributes.Add("class", itemCssClass);
                itemCol.Text = GetText(itemCol, null, text);
            }
            else
            {
                itemCol.Text = GetText(itemCol, Font, text);
            }
        }

        /// <summary>
        /// Each read increments the shared counter atomically, so concurrent renders still get
        /// distinct ids; the first id is 1.
        /// </summary>
        private static string nextMarkerId => Interlocked.Increment(ref _uniqueMarkerCount).ToString(System.Globalization.CultureInfo.InvariantCulture);

        private static int _uniqueMarkerCount = 0;
        private Size textSize = Size.Empty;
        private Size captionSize = Size.Empty;
        /// <summary>
        /// Measures the item with the given Graphics and stores the results for Draw. The size is
        /// swatch plus 2 * padding on each axis, plus the measured text and 2 * padding when
        /// included, plus 5 wide and 3 high. For example, rect 20x10, padding 2, text 40x14 gives
        /// width 24 + 44 = 68 and height max(14, 18) = 18, returned as 73x21.
        /// </summary>
        public Size ComputeLayout(Graphics graph, bool bIncludeCaption = true)
        {
            switch (Type)
            {
                case AlfaPOLegendItemType.ShapeWithCaption:
                    // With an empty caption captionSize keeps whatever it already held, which is
                    // zero until a caption is measured.
                    if (caption != "")
                    {
                        SizeF captionSizeLocal = graph.MeasureString(caption, CaptionFont);
                        // Truncates the float measurement before the extra pixel is added, so 37.6
                        // becomes 37 and then 38.
                        captionSize.Width = (int)captionSizeLocal.Width;
                        captionSize.Height = (int)captionSizeLocal.Height;
                        // для обрезания
                        captionSize.Width++;
                        captionSize.Height++;
                    }

                    // An explicit size wins per dimension; otherwise the swatch takes the measured
                    // caption size.
                    if (rectSize.Width > 0)
                    {
                        rectWidth = rectSize.Width;
                    }
                    else
                    {
                        rectWidth = captionSize.Width;
                    }
                    if (rectSize.Height > 0)
                    {
                        rectHeight = rectSize.Height;
                    }
                    else
                    {
                        rectHeight = captionSize.Height;
                    }

                    break;
                case AlfaPOLegendItemType.Icon:
                    // Large icons are 32 pixels square; Small and any other value use 22.
                    switch (iconType)
                    {
                        case AlfaIconType.Small:
                            rectWidth = 22;
                            rectHeight = 22;
                            break;
                        case AlfaIconType.Large:
                            rectWidth = 32;
                            rectHeight = 32;
                            break;
                        default:
                            rectWidth = 22;
                            rectHeight = 22;
                            break;
                    }
                    break;
                default:
                    // All other types, including POImage, PObject and ArcImage, rely entirely on
                    // the configured rectSize.
                    rectWidth = rectSize.Width;
                    rectHeight = rectSize.Height;
                    break;
            }

            width = rectWidth + 2 * padding;
            height = rectHeight + 2 * padding;

            // When text is excluded, textSize keeps its previous value; the single-swatch render
            // passes false to both ComputeLayout and Draw, so it is never read.
            if (text != "" & bIncludeCaption)
            {
                SizeF converted = graph.MeasureString(text, Font);
                textSize.Width = (int)converted.Width;
                textSize.Height = (int)converted.Height;
                width += textSize.Width + 2 * padding;
                height = Math.Max(height, textSize.Height + 2 * padding);
            }
            height += 3;
            width += 5;
            return new Size(width, height);
        }

        /// <summary>
        /// Paints the item at the inherited x, y using the sizes from the last ComputeLayout call.
        /// The shape swatch is centered inside the colRectWidth column and vertically in the item
        /// height, and the text is drawn to the right of that column.
        /// </summary>
        internal void Draw(Graphics graph, AlfaModelSource ms, bool IncludeText = true)
        {
            Rectangle rect = new Rectangle(this.x, this.y, this.rectWidth, this.rectHeight);
            // Example: colRectWidth 30, rectWidth 20, padding 2 shifts the swatch right by (30 -
            // 20 - 4) / 2 = 3; a swatch wider than the column gives a negative shift.
            rect.X += (colRectWidth - rectWidth - 2 * padding) / 2;
            rect.Y += (height - rectHeight - 2 * padding) / 2;

            // Only a negative absolute X is clamped; a negative shift that still leaves X at or
            // above zero is kept.
            if (rect.X < 0)
            {
                rect.X = 0;
            }

            switch (type)
            {
                case AlfaPOLegendItemType.ShapeWithCaption:
                    DrawLegendShape(graph, rect);
                    if (caption != "")
                    {
                        // Centers the caption over the swatch using the smaller of swatch and
                        // caption width, then adds the padding; the caption rectangle stays
                        // rectWidth wide, so longer text is cut at its edge.
                        int cx = rect.X + (rect.Width - Math.Min(rectWidth, captionSize.Width)) / 2 + padding;
                        int cy = rect.Y + (rect.Height - captionSize.Height) / 2;
                        Rectangle captionRect = new Rectangle(cx, cy, rectWidth, captionSize.Height);
                        using (StringFormat sf = new StringFormat())
                        {
                            using (SolidBrush br = new SolidBrush(captionForeColor))
                            {
                                graph.DrawString(caption, this.CaptionFont, br, captionRect, sf);
                            }
                        }
                    }
                    break;
                case AlfaPOLegendItemType.Icon:
                    {
                        Image img = null;
                        // The caption is used as the icon name. The icon is resized to the swatch,
                        // and its bottom-left pixel color is made transparent before drawing at
                        // the item origin.
                        AlfaIcon icon = ms.IconManager.GetIcon(this.caption, this.iconType);
                        if (icon != null && icon.Image != null)
                        {
                            img = icon.Image;
                            Bitmap bitmap = new Bitmap(img, new Size(rectWidth, rectHeight));
                            Color backColor = bitmap.GetPixel(0, bitmap.Height - 1);
                            bitmap.MakeTransparent(backColor);
                            graph.DrawImage(bitmap, this.x, this.y, rectWidth, rectHeight);
                            bitmap.Dispose();
                        }
                        // A missing image zeroes the item's width and height; the text drawn below
                        // then computes its vertical position from a height of 0.
                        if (img == null)
                        {
                            this.width = 0;
                            this.height = 0;
                        }
                    }
                    break;

                case AlfaPOLegendItemType.POImage:
                    {
                        Image img = null;
                        // Only image content is drawn here; an SVG-only POImage leaves img null
                        // and collapses the item as above.
                        if (poImage != null && poImage.IsImage)
                        {
                            img = poImage.Image;
                        }
                        if (img != null)
                        {
                            graph.DrawImage(img, this.x, this.y, rectWidth, rectHeight);
                        }
                        if (img == null)
                        {
                            this.width = 0;
                            this.height = 0;
                        }
                    }
                    break;
                case AlfaPOLegendItemType.PObject:
                    {
                        Image img = null;
                        if (pObject != null)
                        {
                            // The object renders itself to a bitmap on each Draw call, drawn at
                            // the item origin with the swatch size.
                            img = pObject.GetBitmap();
                        }
                        if (img != null)
                        {
                            graph.DrawImage(img, this.x, this.y, rectWidth, rectHeight);
                        }
                        if (img == null)
                        {
                            this.width = 0;
                            this.height = 0;
                        }
                    }
                    break;
                default:
                    DrawLegendShape(graph, rect);
                    break;
            }
            if (text != "" & IncludeText)
            {
                // Text starts after the swatch column plus twice the padding and is vertically
                // centered using the textSize from ComputeLayout.
                int cx = x + colRectWidth + 2 * padding;
                int cy = y + (height - textSize.Height - 2 * padding) / 2;
                Rectangle textRect = new Rectangle(cx, cy, textSize.Width + padding, textSize.Height);
                using (SolidBrush br = new SolidBrush(ForeColor))
                {
                    using (StringFormat sf = new StringFormat())
                    {
                        graph.DrawString(text, this.Font, br, textRect, sf);
                    }
                }
            }
        }

        /// <summary>
        /// Fills first and then strokes so the border is drawn on top of the fill.
        /// </summary>
        private void DrawLegendShape(Graphics graph, Rectangle rect)
        {
            using (SolidBrush brush = new SolidBrush(BackgroundColor))
            {
                FillShape(graph, rect, brush);
                if (bDrawBorder)
                {
                    using (Pen pen = new Pen(BorderColor, borderWidth))
                    {
                        DrawShape(graph, rect, pen);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same point helpers as FillShape so the outline and fill match for each shape.
        /// </summary>
        private void DrawShape(Graphics graph, Rectangle rect, Pen pen)
        {
            switch (Shape)
            {
                case AlfaMilestoneShape.Circle:
                    graph.DrawEllipse(pen, rect);
                    break;
                case AlfaMilestoneShape.Triangle:
                    Point[] pts = GanttDiagramConverter.CalcTrianglePoints(rect);
                    graph.DrawPolygon(pen, pts);
                    break;
                case AlfaMilestoneShape.FlippedTriangle:
                    Point[] pts2 = GanttDiagramConverter.CalcFlippedTrianglePoints(rect);
                    graph.DrawPolygon(pen, pts2);
                    break;
                case AlfaMilestoneShape.Diamond:
                    Point[] pts3 = GanttDiagramConverter.CalcDiamondPoints(rect);
                    graph.DrawPolygon(pen, pts3);
                    break;
                default:
                    graph.DrawRectangle(pen, rect);
                    break;
            }
        }

        /// <summary>
        /// Mirrors DrawShape case by case; any shape not listed falls back to a rectangle in both.
        /// </summary>
        private void FillShape(Graphics graph, Rectangle rect, SolidBrush brush)
        {
            switch (Shape)
            {
                case AlfaMilestoneShape.Circle:
                    graph.FillEllipse(brush, rect);
                    break;
                case AlfaMilestoneShape.Triangle:
                    Point[] pts = GanttDiagramConverter.CalcTrianglePoints(rect);
                    graph.FillPolygon(brush, pts);
                    break;
                case AlfaMilestoneShape.FlippedTriangle:
                    Point[] pts2 = GanttDiagramConverter.CalcFlippedTrianglePoints(rect);
                    graph.FillPolygon(brush, pts2);
                    break;
                case AlfaMilestoneShape.Diamond:
                    Point[] pts3 = GanttDiagramConverter.CalcDiamondPoints(rect);
                    graph.FillPolygon(brush, pts3);
                    break;
                default:
                    graph.FillRectangle(brush, rect);
                    break;
            }
        }
    }

    public class AlfaPOLegendGroupArray : List<AlfaPOLegendGroup>
    {
    }

    public class AlfaPOLegendItemArray : List<AlfaPOLegendItem>
    {
    }
    /// <summary>
    /// Renders an AlfaPOLegend, or one of its items, into images; the model source is passed to
    /// Draw so icon swatches can be looked up.
    /// </summary>
    public class POLegendConverter : ImageConverterBase
    {
        private AlfaPOLegend legend;
        private AlfaModelSource ms;
        public POLegendConverter(AlfaPOLegend aLegend, AlfaModelSource aMS)
        {
            this.legend = aLegend;
            this.ms = aMS;
        }
        /// <summary>
        /// Returns the whole legend as a dual EMF+/EMF metafile, or null when no screen Graphics is
        /// available or the laid-out size is zero in either dimension. A Graphics for the desktop
        /// window (handle zero) serves both for measuring and as the metafile's reference device.
        /// </summary>
        public AlfaPOImage GetMetafile()
        {
            AlfaPOImage poImage = null;

            Graphics graph = null;
            using (Graphics metaGraph = Graphics.FromHwnd(IntPtr.Zero))
            {
                if (metaGraph == null)
                {
                    return null;
                }

                // Layout must happen before GetHdc, because a Graphics cannot be used for
                // measuring while its device context is checked out.
                Size layoutSize = legend.ComputeLayout(metaGraph);
                if (layoutSize.Width <= 0 || layoutSize.Height <= 0)
                {
                    return null;
                }
                IntPtr hdcMetafile = metaGraph.GetHdc();
                try
                {
                    Rectangle contentRect = new Rectangle(0, 0, layoutSize.Width, layoutSize.Height);
                    // The frame rectangle comes from the base class's scaling of the pixel content
                    // size.
                    RectangleF effectiveRect = GetMetafileScaledRectangle(contentRect);
                    Metafile metafile = new Metafile(hdcMetafile, effectiveRect, MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
                    poImage = new AlfaPOImage(metafile);
                    // Drawing into the metafile's Graphics records the commands; disposing it ends
                    // the recording, so poImage is complete only after this block.
                    using (graph = Graphics.FromImage(metafile!))
                    {
                        graph.SmoothingMode = SmoothingMode.HighQuality;
                        graph.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                        legend.Draw(graph, this.ms);
                    }
                }
                finally
                {
                    // The device context is released even if creating or drawing the metafile
                    // throws.
                    metaGraph.ReleaseHdc(hdcMetafile);
                }
                return poImage;
            }
        }

        /// <summary>
        /// Same sequence as GetMetafile but paints into a raster bitmap exactly the laid-out size
        /// in pixels.
        /// </summary>
        public AlfaPOImage GetBitmap()
        {
            AlfaPOImage poImage = null;

            Graphics graph = null;
            using (Graphics metaGraph = Graphics.FromHwnd(IntPtr.Zero))
            {
                if (metaGraph == null)
                {
                    return null;
                }

                Size layoutSize = legend.ComputeLayout(metaGraph);
                if (layoutSize.Width <= 0 || layoutSize.Height <= 0)
                {
                    return null;
                }
                IntPtr hdcMetafile = metaGraph.GetHdc();
                try
                {
                    Rectangle contentRect = new Rectangle(0, 0, layoutSize.Width, layoutSize.Height);
                    Bitmap bmp = null;
                    // Bitmap allocation fails for sizes GDI+ cannot handle; the original error is
                    // logged and replaced by a PrideRenException carrying the too-large-image
                    // message.
                    try
                    {
                        bmp = new Bitmap(contentRect.Width, contentRect.Height);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
                        throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
                    }

                    poImage = new AlfaPOImage(bmp);
                    using (graph = Graphics.FromImage(bmp!))
                    {
                        graph.SmoothingMode = SmoothingMode.HighQuality;
                        graph.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                        legend.Draw(graph, this.ms);
                    }
                }
                finally
                {
                    metaGraph.ReleaseHdc(hdcMetafile);
                }
                return poImage;
            }
        }

        /// <summary>
        /// Renders a single item's swatch without its text: layout and drawing both exclude the
        /// text, so the bitmap holds only the swatch area plus padding.
        /// </summary>
        private AlfaPOImage GetBitMap(AlfaPOLegendItem anPoLegendItem)
        {
            AlfaPOImage poImage = null;

            Graphics graph = null;
            using (Graphics metaGraph = Graphics.FromHwnd(IntPtr.Zero))
            {
                if (metaGraph == null)
                {
                    return null;
                }

                Size layoutSize = anPoLegendItem.ComputeLayout(metaGraph, false);
                if (layoutSize.Width <= 0 || layoutSize.Height <= 0)
                {
                    return null;
                }
                IntPtr hdcMetafile = metaGraph.GetHdc();
                try
                {
                    Rectangle contentRect = new Rectangle(0, 0, layoutSize.Width, layoutSize.Height);
                    Bitmap bmp = null;
                    try
                    {
                        bmp = new Bitmap(contentRect.Width, contentRect.Height);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
                        throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
                    }

                    poImage = new AlfaPOImage(bmp);
                    using (graph = Graphics.FromImage(bmp!))
                    {
                        graph.SmoothingMode = SmoothingMode.HighQuality;
                        graph.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                        anPoLegendItem.Draw(graph, this.ms, false);
                    }

                }
                finally
                {
                    metaGraph.ReleaseHdc(hdcMetafile);
                }
                return poImage;
            }
        }
        /// <summary>
        /// Returns the item's swatch as a base64 PNG data URI, or as the outer HTML of its SVG
        /// element for ArcImage items, and an empty string when the swatch bitmap cannot be
        /// produced.
        /// </summary>
        public string GetEncryptedImageSrc(AlfaPOLegendItem anPoLegendItem)
        {
            AlfaPOImage poImage = GetBitMap(anPoLegendItem);
            if (poImage == null || poImage.Image == null)
            {
                return string.Empty;
            }

            if (anPoLegendItem.Type == AlfaPOLegendItemType.ArcImage)
            {
                OutlineControl itemRow = new OutlineControl("tr");
                anPoLegendItem.CreateHtmlControls(itemRow);

                // itemRow.Controls[0] is the swatch cell added first by CreateHtmlControls, and
                // its first child is the svg element of the ArcImage branch; each call consumes
                // fresh marker ids.
                return ((OutlineControl)itemRow.Controls[0].Controls[0]).GetOuterHtmlString();
            }
            else
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    // The PNG bytes are base64-encoded into a data URI that can be used directly
                    // as an image src.
                    poImage.Image.Save(stream, ImageFormat.Png);
                    return "data:image/png;base64," + System.Convert.ToBase64String(stream.ToArray());
                }
            }
        }
    }
}
