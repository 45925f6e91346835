/*
 * Renders a legend as HTML inside a fixed-size modal dialog. The content div holds one div per
 * group that has items, each containing a floated table with one row per item, and an optional
 * note line is added last. Each row is filled according to the item type: CSS-styled divs for
 * plain rectangles, image references for icons, inline SVG for POImage markup and arc samples, and
 * GDI+ bitmaps encoded as base64 PNG data URIs for other images and non-rectangular shapes. A
 * static counter shared by all instances gives every SVG marker a unique id.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;




using System.IO;
using System.Threading;
using System.Globalization;



using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    /// <summary>
    /// Modal dialog that shows one legend; the legend passed to the constructor is the only data
    /// source for its content.
    /// </summary>
    public class LegendForm : ModalDialogForm
    {
        /// <summary>
        /// Assigned in the constructor and read without a null check by CreateDlgViewControls, so
        /// it must be non-null before the view is built.
        /// </summary>
        private AlfaPOLegend legend = null;


        /// <summary>
        /// ID and varName are both set to "_legendForm"; varName also becomes the client-side
        /// variable name in AddEmbededScripts.
        /// </summary>
        public LegendForm(IContentProvider anOwner, AlfaPOLegend aLegend) : base(anOwner)
        {
            ID = "_legendForm";
            varName = ID;

            legend = aLegend;
        }

        /// <summary>
        /// The frame is a fixed 800 by 600 regardless of how many groups or items the legend holds.
        /// </summary>
        protected override Size GetFrameSize()
        {
            return new Size(800, 600);
        }

        /// <summary>
        /// The only footer button closes the dialog with the OK result and a translated "Close"
        /// caption, styled as the primary button.
        /// </summary>
        public override void CreateFooterControls(GenericControl aFooter)
        {
            WebButton btn = CreateButton(aFooter, DlgResOk, Tr.Translate("Close"));
            btn.SetPrimaryStyle();
        }

        protected override void AddEmbededScripts()
        {
            // With the fixed ID this produces: _legendForm = new LegendForm("_legendForm",
            // "_legendForm"); which binds the client-side object to this dialog.
            string script = varName + " = new LegendForm(\"" + varName + "\", \"" + ID + "\");";
            // The script is registered through the owner with an empty key and no control, so it
            // is emitted as standalone script text.
            owner.AddContentObject("", (GenericControl)null, script);
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            this.SetDlgCaption(Tr.Translate("Legend"));
            // The frame starts at opacity 0, and a one-second linear opacity transition is
            // attached only when the next checks pass.
            dlgFrame.Style["opacity"] = "0";
            // Without a presentation object no transition is added; the opacity 0 set above is
            // still applied.
            if (legend.PresObject != null)
            {
                if (!legend.PresObject.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAnimation) && legend.PresObject.IsAnimationEnabled)
                    dlgFrame.Style["transition"] = "opacity 1s linear";
            }
            GenericControl div = aViewDiv.CreateControl("div");
            div.ClassName = "lg_content";
            // Groups are built before the note so the note always comes last in the content div.
            CreateLegendFromGroups(div, legend);
            // A note made only of whitespace is skipped, while group captions below are only
            // checked for being empty.
            if (!String.IsNullOrWhiteSpace(legend.NoteText))
            {
                GenericControl divNotText = div.CreateControl("div");
                GenericControl spanNotText = divNotText.CreateControl("span");
                spanNotText.ClassName = "lg_group_cap";
                spanNotText.InnerText = legend.NoteText;
                // The note reuses the group caption class and adds a 10px left indent to set it
                // apart.
                spanNotText.Style["margin-left"] = "10px";
            }
        }

        /// <summary>
        /// Walks the groups in order and gives each item its own table row; DrawSingleLegendItems
        /// fills the cells of that row.
        /// </summary>
        private void CreateLegendFromGroups(GenericControl aDiv, AlfaPOLegend aLegend)
        {
            for (int i = 0; i < aLegend.Groups.Count; i++)
            {
                AlfaPOLegendGroup group = aLegend.Groups[i];
                // A group with no items produces no markup at all, not even its caption.
                if (group.Items.Count == 0)
                    continue;
                GenericControl groupDiv = aDiv.CreateControl("div");
                groupDiv.ClassName = "lg_group";
                if (!string.IsNullOrEmpty(group.Text))
                {
                    GenericControl ctrl = groupDiv.CreateControl("span");
                    ctrl.ClassName = "lg_group_cap";
                    ctrl.InnerText = group.Text;
                    // The clear div after the caption makes the left-floated table below start on
                    // its own line and not beside the caption.
                    groupDiv.Controls.Add(GenericControl.CreateClearDiv());
                }
                GenericControl table = groupDiv.CreateControl("table");
                table.ClassName = "lg_table";
                // Inline-block plus left float lets the tables of consecutive groups sit side by
                // side while space remains.
                table.Style["display"] = "inline-block";
                table.Style["float"] = "left";

                for (int j = 0; j < group.Items.Count; j++)
                {
                    AlfaPOLegendItem item = group.Items[j];
                    GenericControl tr = table.CreateControl("tr");


                    DrawSingleLegendItems(aLegend, item, tr);
                }
            }
        }

        /// <summary>
        /// Chooses a cell builder by item type. Listed types return early, except Shape with the
        /// Rectangle shape, which breaks out just like any type the switch does not list and
        /// reaches the generic rectangle code below.
        /// </summary>
        private void DrawSingleLegendItems(AlfaPOLegend aLegend, AlfaPOLegendItem anItem, GenericControl tr)
        {
            switch (anItem.Type)
            {
                case AlfaPOLegendItemType.ShapeWithCaption:
                    DrawShapeWithCaptionItem(aLegend, anItem, tr, true);
                    return;
                case AlfaPOLegendItemType.Icon:
                    DrawIconItem(anItem, tr);
                    return;
                case AlfaPOLegendItemType.POImage:
                    DrawPOImage(anItem, tr);
                    return;
                case AlfaPOLegendItemType.PObject:
                    DrawPObject(aLegend, anItem, tr);
                    return;
                case AlfaPOLegendItemType.ArcImage:
                    DrawArcItem(anItem, tr);
                    return;
                case AlfaPOLegendItemType.Shape:
                    // A rectangular Shape item uses the generic CSS rectangle below; other shapes
                    // are drawn as bitmaps, with checkCaption false so no caption is painted
                    // inside them.
                    if (anItem.Shape == AlfaMilestoneShape.Rectangle)
                        break;
                    DrawShapeWithCaptionItem(aLegend, anItem, tr, false);
                    return;
            }

            // Background falls back to Transparent, and the border falls back to the background,
            // so an item with background #FF0000 and no border color gets a #FF0000 border that
            // blends in.
            string backColor = "Transparent";
            if (anItem.RealBackgroundColor != Color.Empty)
                backColor = ColorTranslator.ToHtml(anItem.RealBackgroundColor);

            string borderColor = backColor;
            if (anItem.RealBorderColor != Color.Empty)
                borderColor = ColorTranslator.ToHtml(anItem.RealBorderColor);

            GenericControl td = tr.CreateControl("td");
            td.Style["text-align"] = "center";
            td.Style["vertical-align"] = "middle";
            td.Style["padding"] = "1px";
            // The first cell holds the sized rectangle swatch; the second cell holds the item
            // text.
            DrawRectangularItem(td, anItem, backColor, borderColor);

            // Отображение заголовка сопутствующего элемента
            td = tr.CreateControl("td");
            td.ClassName = "lg_itm_cap";
            DataSetControl.SetCellFontStyle(td, anItem.DsFontStyle);
            // Unlike the other builders, the text is assigned here even when it is null or empty.
            td.InnerText = anItem.Text;
        }

        /// <summary>
        /// Builds a div sized by RectangleSize with a 2px corner radius; for a 16x10 size,
        /// BorderWidth 1 and border #000000 it gets width 16px, height 10px and border "solid 1px
        /// #000000".
        /// </summary>
        private void DrawRectangularItem(GenericControl aParentControl, AlfaPOLegendItem anItem, string aBackColor, string aBorderColor)
        {
            GenericControl contentDiv = aParentControl.CreateControl("div");
            // Не трогать overflow:hidden, без него начинаются проблемы с перегородками между элементами
            contentDiv.Style["overflow"] = "hidden";
            contentDiv.Style["width"] = anItem.RectangleSize.Width.ToString() + "px";
            contentDiv.Style["height"] = anItem.RectangleSize.Height.ToString() + "px";
            contentDiv.Style["background-color"] = aBackColor;
            contentDiv.Style["border-radius"] = "2px";
            contentDiv.Style["border"] = String.Format("solid {0}px {1}", anItem.BorderWidth, aBorderColor);
        }

        /// <summary>
        /// Renders the item's object to a bitmap and embeds it as a PNG data URI sized to the
        /// bitmap's own pixel size.
        /// </summary>
        private void DrawPObject(AlfaPOLegend aLegend, AlfaPOLegendItem anItem, GenericControl tr)
        {
            GenericControl td = tr.CreateControl("td");
            td.Style["text-align"] = "center";
            td.Style["vertical-align"] = "middle";
            td.Style["padding"] = "1px";
            // Any exception from rendering or encoding is swallowed, leaving the symbol cell empty
            // so one failing item does not stop the rest of the legend.
            try

            {
                Image image = anItem.PObject.GetBitmap();
                if (image != null)
                {
                    GenericControl imgControl = td.CreateControl("img");

                    imgControl.Attributes["src"] = SaveImage(aLegend, image);

                    imgControl.Style["width"] = image.Width.ToString() + "px";
                    imgControl.Style["height"] = image.Height.ToString() + "px";
                }
            }
            catch
            {
            }
            // The second cell is created but left empty, which keeps the row at two columns like
            // the others; this item type shows no caption text.
            td = tr.CreateControl("td");
        }

        /// <summary>
        /// SVG images are inserted as raw markup; raster images are re-encoded as PNG and inlined
        /// as a data URI; an image that is neither leaves the symbol cell empty.
        /// </summary>
        private static void DrawPOImage(AlfaPOLegendItem anItem, GenericControl tr)
        {
            GenericControl td = tr.CreateControl("td");
            td.Style["text-align"] = "center";
            td.Style["vertical-align"] = "middle";
            td.Style["padding"] = "1px";
            AlfaPOImage image = anItem.POImage;
            if (image.IsSvg)
            {
                LiteralControl ctrl = new LiteralControl(image.SvgText);
                td.Controls.Add(ctrl);

            }
            else if (image.IsImage)
            {
                GenericControl imgControl = td.CreateControl("img");


                Image svgImage = anItem.POImage.Image;
                using (MemoryStream lMs = new MemoryStream())
                {
                    // Re-encoding to PNG means any raster format the image holds ends up under the
                    // fixed image/png prefix.
                    svgImage.Save(lMs, ImageFormat.Png);

                    string lBase64 = Convert.ToBase64String(lMs.ToArray());

                    imgControl.Attributes["src"] = "data:image/png;base64," + lBase64;
                }
            }

            td = tr.CreateControl("td");
            td.ClassName = "lg_itm_cap";
            DataSetControl.SetCellFontStyle(td, anItem.DsFontStyle);
            // An empty text leaves the caption cell present but blank so the row keeps two
            // columns.
            if (!String.IsNullOrEmpty(anItem.Text))
            {
                td.InnerText = anItem.Text;
            }
        }

        /// <summary>
        /// Uses the name returned by GetIconFileName directly as the img source; the item's
        /// background and border colors go on the caption cell, not on the icon.
        /// </summary>
        private static void DrawIconItem(AlfaPOLegendItem anItem, GenericControl tr)
        {
            string iconFile = anItem.GetIconFileName(anItem.Caption, anItem.IconType);
            GenericControl td = tr.CreateControl("td");
            td.Style["text-align"] = "center";
            td.Style["vertical-align"] = "middle";
            td.Style["padding"] = "1px";
            GenericControl imgControl = td.CreateControl("img");

            imgControl.Attributes["src"] = iconFile;

            td = tr.CreateControl("td");
            td.ClassName = "lg_itm_cap";
            if (anItem.RealBackgroundColor != Color.Empty)
            {
                td.Style["background-color"] = ColorTranslator.ToHtml(anItem.RealBackgroundColor);
            }
            if (anItem.RealBorderColor != Color.Empty)
            {
                // The border is always 1px here, whatever the item's BorderWidth is.
                td.Style["border"] = "solid 1px " + ColorTranslator.ToHtml(anItem.RealBorderColor);
            }
            DataSetControl.SetCellFontStyle(td, anItem.DsFontStyle);
            if (!String.IsNullOrEmpty(anItem.Text))
            {
                td.InnerText = anItem.Text;
            }
        }

        /// <summary>
        /// Shared across every LegendForm instance and thread, so marker ids stay distinct between
        /// separate renders in the same process.
        /// </summary>
        private static int _uniqueMarkerCount = 0;

        /// <summary>
        /// Interlocked.Increment makes concurrent reads return distinct values; the first read
        /// returns "1", the next "2", formatted with the invariant culture.
        /// </summary>
        private static string nextMarkedId
        {
            get { return Interlocked.Increment(ref _uniqueMarkerCount).ToString(CultureInfo.InvariantCulture); }
        }
        /// <summary>
        /// Draws a 50 by 22 SVG sample of a connecting line, with optional arrow markers at its
        /// ends, followed by the caption cell.
        /// </summary>
        private static void DrawArcItem(AlfaPOLegendItem anItem, GenericControl tr)
        {
            string iconFile = anItem.GetIconFileName(anItem.Caption, anItem.IconType);
            GenericControl td = tr.CreateControl("td");
            td.Style["text-align"] = "center";
            td.Style["vertical-align"] = "middle";
            td.Style["padding"] = "1px";
            AlfaPOLegendArcItemDescr arcDescr = anItem.ArcItemDescr;

            GenericControl svgContainer = td.CreateAttributedSVGControl();
            svgContainer.Attributes["Width"] = (50).ToString(CultureInfo.InvariantCulture);
            svgContainer.Attributes["Height"] = (22).ToString(CultureInfo.InvariantCulture);

            double capOffset = 0.0;
            float defaultLineThickness = arcDescr.Width;
            double endOffset = 0.0;
            GenericControl defsControl = svgContainer.CreateControl("defs");
            string startMarkerName = null;
            // AddMarkerDefinition adds a marker to defs and returns a size factor; multiplying it
            // by the line width gives the horizontal space kept free for that cap.
            if (arcDescr.StartCap.Style != AlfaLinkArrowStyle.None)
            {
                // The marker id must be unique on the page because the line refers to it through
                // url(#id), and several arc items can be shown at once.
                startMarkerName = "m_start" + nextMarkedId;
                capOffset = SvgMarkers.AddMarkerDefinition(defsControl, arcDescr.StartCap.Style, true, startMarkerName, arcDescr.Color) * defaultLineThickness;
            }

            string endMarkerName = null;
            if (arcDescr.EndCap.Style != AlfaLinkArrowStyle.None)
            {
                endMarkerName = "m_end" + nextMarkedId;
                endOffset = SvgMarkers.AddMarkerDefinition(defsControl, arcDescr.EndCap.Style, false, endMarkerName, arcDescr.Color) * defaultLineThickness;
            }

            // Centers the line vertically in the 22px box by taking half the width off 11; a width
            // of 2 gives y "10", and a width of 3 gives "9.5".
            string lineY = (11.0 - arcDescr.Width / 2).ToString(CultureInfo.InvariantCulture);
            // minSize is the shortest line length that still shows a full pattern of the dash
            // style.
            double minSize = SvgLineStyleManager.GetMinimumSampleSize(arcDescr.DashStyle);

            // The line and both caps must fit into the 50px width. Example: minSize 40 with caps
            // 20 and 20 totals 80, so k is 0.625 and the values become 25, 12.5 and 12.5, giving a
            // line from 12.5 to 37.5.
            double arcLength = minSize + capOffset + endOffset;
            if (arcLength > 50.0)
            {
                double k = 50.0 / arcLength;
                capOffset *= k;
                minSize *= k;
                endOffset *= k;
                arcLength = 50.0;
            }
            else
            {
                // When everything already fits, the line grows to fill the box instead. Example:
                // caps 12 and 8 give minSize 30, so the line runs from 12 to 42 and leaves 8 for
                // the end marker.
                minSize = 50.0 - capOffset - endOffset;
            }
            GenericControl lineControl = svgContainer.CreateControl("line");

            // Starting at capOffset leaves room on the left for the start marker to be drawn
            // outside the line.
            lineControl.Attributes["x1"] = capOffset.ToString(CultureInfo.InvariantCulture);
            lineControl.Attributes["x2"] = (capOffset + minSize).ToString(CultureInfo.InvariantCulture);
            lineControl.Attributes["y1"] = lineControl.Attributes["y2"] = lineY;

            SvgLineStyleManager.SetDashStyle(lineControl, arcDescr.DashStyle);

            lineControl.Attributes["stroke-width"] = arcDescr.Width.ToString(CultureInfo.InvariantCulture);
            lineControl.Attributes["stroke"] = AlfaColorTranslator.ToHtml(arcDescr.Color);

            // A marker reference is added only when a definition was created above, so None caps
            // produce no url(#...) attribute.
            if (!QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(startMarkerName))
            {
                lineControl.Attributes["marker-start"] = "url(#" + startMarkerName + ")";
            }
            if (!QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(endMarkerName))
            {
                lineControl.Attributes["marker-end"] = "url(#" + endMarkerName + ")";
            }

            td = tr.CreateControl("td");
            td.ClassName = "lg_itm_cap";
            if (anItem.RealBackgroundColor != Color.Empty)
            {
                td.Style["background-color"] = ColorTranslator.ToHtml(anItem.RealBackgroundColor);
            }
            if (anItem.RealBorderColor != Color.Empty)
            {
                td.Style["border"] = "solid 1px " + ColorTranslator.ToHtml(anItem.RealBorderColor);
            }
            // Unlike icon items, the arc caption also takes the item's caption foreground color.
            if (anItem.CaptionForeColor != Color.Empty)
            {
                td.Style["color"] = ColorTranslator.ToHtml(anItem.CaptionForeColor);
            }

            DataSetControl.SetCellFontStyle(td, anItem.DsFontStyle);
            if (!String.IsNullOrEmpty(anItem.Text))
            {
                td.InnerText = anItem.Text;
            }
        }

        /// <summary>
        /// Handles four cases. A rectangle with checkCaption true shows its caption as HTML text in
        /// a bordered cell, or as an empty sized box when there is no caption. A rectangle with
        /// checkCaption false gets a transparent-default box. Any other shape is drawn as a bitmap
        /// by DrawLegendShape.
        /// </summary>
        private void DrawShapeWithCaptionItem(AlfaPOLegend aLegend, AlfaPOLegendItem anItem, GenericControl tr, bool checkCaption)
        {
            if (anItem.Shape == AlfaMilestoneShape.Rectangle)
            {
                if (checkCaption)
                {
                    string backColor = "Transparent";
                    // With caption checking on, an empty background defaults to WhiteSmoke and an
                    // empty border to black, not to Transparent and the background as in the other
                    // paths.
                    if (anItem.RealBackgroundColor != Color.Empty)
                        backColor = ColorTranslator.ToHtml(anItem.RealBackgroundColor);
                    else
                        backColor = ColorTranslator.ToHtml(Color.WhiteSmoke);

                    string borderColor = backColor;
                    if (anItem.RealBorderColor != Color.Empty)
                        borderColor = ColorTranslator.ToHtml(anItem.RealBorderColor);
                    else
                        borderColor = ColorTranslator.ToHtml(Color.Black);

                    GenericControl td = tr.CreateControl("td");
                    td.Style["color"] = ColorTranslator.ToHtml(anItem.CaptionForeColor);

                    td.Style["text-align"] = "center";
                    td.Style["vertical-align"] = "middle";
                    // An empty caption falls through to the plain sized box below, so the caption
                    // cell only gets padding, fill and border when there is text.
                    if (!String.IsNullOrEmpty(anItem.Caption))
                    {
                        // Рисуем бэкграунд для заголовка.
                        td.Style["padding"] = "0px 3px 0px 3px";
                        td.Style["background-color"] = backColor;
                        td.Style["border"] = "solid 1px " + borderColor;

                        GenericControl span = td.CreateControl("span");
                        span.ClassName = "lg_itm_cap";
                        DataSetControl.SetCellFontStyle(span, anItem.DsFontStyle);
                        // UnicodeChar takes precedence over Caption and is written as an HTML
                        // character reference, so "9679" becomes "&#9679;"; it is only reached
                        // when Caption is also non-empty.
                        if (!String.IsNullOrEmpty(anItem.UnicodeChar))
                        {
                            span.InnerHtml = "&#" + anItem.UnicodeChar + ";";
                        }
                        else
                            span.InnerText = anItem.Caption;
                    }
                    else
                    {
                        td.Style["padding"] = "1px";
                        GenericControl contentDiv = td.CreateControl("div");
                        contentDiv.Style["overflow"] = "hidden";
                        contentDiv.Style["width"] = anItem.RectangleSize.Width.ToString() + "px";
                        contentDiv.Style["height"] = anItem.RectangleSize.Height.ToString() + "px";
                        contentDiv.Style["background-color"] = backColor;
                        contentDiv.Style["border-radius"] = "2px";
                        contentDiv.Style["border"] = String.Format("solid {0}px {1}", anItem.BorderWidth, borderColor);
                    }

                    // Отображение заголовка сопутствующего элемента
                    td = tr.CreateControl("td");
                    td.ClassName = "lg_itm_cap";
                    DataSetControl.SetCellFontStyle(td, anItem.DsFontStyle);
                    if (!String.IsNullOrEmpty(anItem.Text))
                    {
                        td.InnerText = anItem.Text;
                    }
                }
                else
                {
                    // Same output as the generic rectangle in DrawSingleLegendItems: Transparent
                    // background, and a border that falls back to the background color.
                    string backColor = "Transparent";
                    if (anItem.RealBackgroundColor != Color.Empty)
                        backColor = ColorTranslator.ToHtml(anItem.RealBackgroundColor);
                    string borderColor = backColor;
                    if (anItem.RealBorderColor != Color.Empty)
                        borderColor = ColorTranslator.ToHtml(anItem.RealBorderColor);

                    GenericControl td = tr.CreateControl("td");
                    td.Style["text-align"] = "center";
                    td.Style["vertical-align"] = "middle";
                    td.Style["padding"] = "1px";

                    GenericControl contentDiv = td.CreateControl("div");
                    // Не трогать overflow:hidden, без него начинаются проблемы с перегородками между элементами
                    contentDiv.Style["overflow"] = "hidden";
                    contentDiv.Style["width"] = anItem.RectangleSize.Width.ToString() + "px";
                    contentDiv.Style["height"] = anItem.RectangleSize.Height.ToString() + "px";
                    contentDiv.Style["background-color"] = backColor;
                    contentDiv.Style["border-radius"] = "2px";

                    contentDiv.Style["border"] = String.Format("solid {0}px {1}", anItem.BorderWidth, borderColor);

                    // Отображение заголовка сопутствующего элемента
                    td = tr.CreateControl("td");
                    td.ClassName = "lg_itm_cap";
                    DataSetControl.SetCellFontStyle(td, anItem.DsFontStyle);
                    td.InnerText = anItem.Text;
                }
            }

            else
            {
                // Non-rectangular shapes get a bitmap in the first cell and the item text in the
                // second cell.
                GenericControl td = tr.CreateControl("td");

                DrawLegendShape(aLegend, anItem, td, checkCaption);
                td = tr.CreateControl("td");
                td.ClassName = "lg_itm_cap";
                DataSetControl.SetCellFontStyle(td, anItem.DsFontStyle);
                if (!String.IsNullOrEmpty(anItem.Text))
                {
                    td.InnerText = anItem.Text;
                }
            }
        }

        /// <summary>
        /// Paints the item's shape into a bitmap and embeds it in the cell. Colors are turned into
        /// HTML strings first and then back into Color values for the brush and pen.
        /// </summary>
        private void DrawLegendShape(AlfaPOLegend aLegend, AlfaPOLegendItem anItem, GenericControl td, bool checkCaption)
        {

            string backColor = ColorTranslator.ToHtml(anItem.RealBackgroundColor != Color.Empty ? anItem.RealBackgroundColor : Color.WhiteSmoke);
            // The border defaults to black only when caption checking is on; otherwise it falls
            // back to the background so the outline blends in.
            string borderColor = anItem.RealBorderColor != Color.Empty ? ColorTranslator.ToHtml(anItem.RealBorderColor) : (checkCaption ? "Black" : backColor);

            // When no caption is painted inside, the item's own size and border width are used;
            // with a caption the fixed 21x21 size and a 1px pen leave room for the text.
            bool bitmapCardenalShape = !checkCaption || String.IsNullOrWhiteSpace(anItem.Caption);
            Size size = bitmapCardenalShape ? anItem.RectangleSize : DefaultItemSize;
            int thick = bitmapCardenalShape ? anItem.BorderWidth : 1;
            // The bitmap is one pixel larger in each direction because GDI+ outlines reach x =
            // Width and y = Height; a 21x21 shape gives a 22x22 image.
            using (Bitmap bitmap = new Bitmap(size.Width + 1, size.Height + 1))
            {
                using (Graphics graph = Graphics.FromImage(bitmap))
                {
                    using (Brush brush = new SolidBrush(AlfaColorTranslator.FromHtml(backColor)))
                    {
                        using (Pen pen = new Pen(AlfaColorTranslator.FromHtml(borderColor), thick))
                        {
                            AlfaGraphics.SetQualityOptions(graph);

                            int yOffset = 0;
                            Rectangle r = new Rectangle(0, 0, size.Width, size.Height);
                            Rectangle r1 = r;
                            // Shapes without a caption are fitted into a square of the smaller
                            // side, so a 30x16 RectangleSize gives a 16x16 area at the origin.
                            if (bitmapCardenalShape)
                            {
                                if (anItem.Shape != AlfaMilestoneShape.Rectangle)
                                {
                                    int maxEqSize = Math.Min(r.Width, r.Height);
                                    r1.Width = r1.Height = maxEqSize;
                                }
                            }

                            switch (anItem.Shape)
                            {
                                case AlfaMilestoneShape.Triangle:
                                    Point[] trPoints = GanttDiagramConverter.CalcTrianglePoints(r1);
                                    graph.FillPolygon(brush, trPoints);
                                    graph.DrawPolygon(pen, trPoints);
                                    // Triangles move the caption area 2px down, and flipped
                                    // triangles move it 2px up; all other shapes keep the caption
                                    // centered in the full rectangle.
                                    yOffset = 2;
                                    break;
                                case AlfaMilestoneShape.FlippedTriangle:
                                    Point[] ftrPoints = GanttDiagramConverter.CalcFlippedTrianglePoints(r1);
                                    graph.FillPolygon(brush, ftrPoints);
                                    graph.DrawPolygon(pen, ftrPoints);
                                    yOffset = -2;
                                    break;
                                case AlfaMilestoneShape.Diamond:
                                    Point[] dmPoints = GanttDiagramConverter.CalcDiamondPoints(r1);
                                    graph.FillPolygon(brush, dmPoints);
                                    graph.DrawPolygon(pen, dmPoints);
                                    break;
                                case AlfaMilestoneShape.Circle:
                                    graph.FillEllipse(brush, r1);
                                    graph.DrawEllipse(pen, r1);
                                    break;
                                // Any other shape value gets a rounded rectangle when no caption
                                // is painted, and a plain rectangle over the full area when one
                                // is.
                                default:
                                    if (bitmapCardenalShape)
                                    {
                                        using (GraphicsPath rPath = GetRoundedRect(r1, 2.0f))
                                        {
                                            graph.FillPath(brush, rPath);
                                            graph.DrawPath(pen, rPath);
                                        }
                                    }
                                    else
                                    {
                                        graph.FillRectangle(brush, r);
                                        graph.DrawRectangle(pen, r);
                                    }
                                    break;
                            }
                            // The caption is painted after the shape so it lies on top, and it is
                            // placed in the full rectangle r, not in the squared r1.
                            if (checkCaption)
                            {
                                DrawMilestoneString(anItem, r, graph, yOffset);
                            }

                            // Encoding happens here while the bitmap and graphics are still alive;
                            // SaveImage returns a string, so disposing the bitmap afterwards does
                            // not affect the page.
                            EmbedImage(aLegend, td, bitmap);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Builds a closed path starting after the top-left corner and going clockwise. Each AddArc
        /// sweeps 90 degrees from 270, 0, 90 and 180 for the top-right, bottom-right, bottom-left
        /// and top-left corners, and the path joins each segment to the previous end point. The
        /// caller disposes the returned path.
        /// </summary>
        private GraphicsPath GetRoundedRect(Rectangle baseRect, float cornerRadius)
        {
            int ax = baseRect.X;
            int ay = baseRect.Y;
            int width = baseRect.Width;
            int height = baseRect.Height;

            float diameter = cornerRadius * 2f;
            GraphicsPath path = new GraphicsPath();
            path.AddLine(ax + cornerRadius, ay, ax + width - diameter, ay);
            path.AddArc(ax + width - diameter, ay, diameter, diameter, 270f, 90f);
            path.AddLine(ax + width, ay + cornerRadius, ax + width, ay + height - diameter);
            path.AddArc(ax + width - diameter, ay + height - diameter, diameter, diameter, 0f, 90f);
            path.AddLine(ax + width - diameter, ay + height, ax + cornerRadius, ay + height);
            path.AddArc(ax, ay + height - diameter, diameter, diameter, 90f, 90f);
            path.AddLine(ax, ay + height - diameter, ax, ay + cornerRadius);
            path.AddArc(ax, ay, diameter, diameter, 180f, 90f);
            path.CloseFigure();

            return path;
        }

        /// <summary>
        /// Adds an img whose CSS size equals the bitmap's pixel size, such as 22px by 22px for the
        /// default item size, so the browser does not rescale it.
        /// </summary>
        private void EmbedImage(AlfaPOLegend aLegend, GenericControl td, Bitmap bitmap)
        {
            Image image = bitmap;
            GenericControl imgControl = td.CreateControl("img");

            imgControl.Attributes["src"] = SaveImage(aLegend, image);

            imgControl.Style["width"] = image.Width.ToString() + "px";
            imgControl.Style["height"] = image.Height.ToString() + "px";
        }

        /// <summary>
        /// Draws the caption centered both ways without wrapping or clipping, in a regular font one
        /// point smaller than CaptionFont; a size of 9 becomes 8.
        /// </summary>
        private static void DrawMilestoneString(AlfaPOLegendItem anItem, Rectangle rect, Graphics graph, int yOffset)
        {
            if (!String.IsNullOrWhiteSpace(anItem.Caption))
            {
                using (StringFormat strFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip))
                {
                    using (Brush capBrush = new SolidBrush(anItem.CaptionForeColor))
                    {
                        using (Font capFont = new Font(anItem.CaptionFont.FontFamily, anItem.CaptionFont.Size - 1, FontStyle.Regular))
                        {
                            strFormat.Alignment = StringAlignment.Center;
                            strFormat.LineAlignment = StringAlignment.Center;
                            // A non-zero offset moves the text area vertically by yOffset pixels
                            // while keeping its width and height.
                            Rectangle captionRect = yOffset == 0 ? rect:new Rectangle(0, yOffset, rect.Width, rect.Height);
                            graph.DrawString(anItem.Caption, capFont, capBrush, captionRect, strFormat);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Encodes the image as PNG into memory and returns it as a data URI string. The image is
        /// not disposed here; the caller keeps ownership.
        /// </summary>
        private string SaveImage(AlfaPOLegend aLegend, Image anImage)
        {
            using (MemoryStream lMs = new MemoryStream())
            {
                anImage.Save(lMs, ImageFormat.Png);

                string lBase64 = "data:image/png;base64," + Convert.ToBase64String(lMs.ToArray());

                return lBase64;
            }
        }

        /// <summary>
        /// Bitmap size used when the caption is painted inside a non-rectangular shape.
        /// </summary>
        static readonly Size DefaultItemSize = new Size(21, 21);
    }
}
