/*
 * Renders a tree diagram to a bitmap, an EMF metafile or SVG markup. MeasureGraph runs the
 * diagram's layout and collects every node into a flat list. It then gives each node a shape
 * rectangle, a caption rectangle (kept by node Id) and a bounding rectangle, and groups the nodes
 * into lanes by level. The bitmap, metafile and SVG methods share that measured state, and they
 * call MeasureGraph first if it has not run. LaneObjects limits what is drawn to a subset of
 * nodes, so a large diagram can be cut into tiles at given offsets. Dispose frees the font, the
 * string format and any measuring bitmap the converter created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.Html;

namespace PrideRen
{
    /// <summary>
    /// Draws an AlfaPresentationTreeDiagram as bitmap, metafile or SVG. MeasureGraph lays the
    /// tree out, measures the node captions and groups the nodes into one lane per level; the
    /// drawing methods measure on their own when that has not been done yet.
    /// </summary>
    public class PresentationTreeDiagramConverter : ImageConverterBase, IDisposable
    {
        /// <summary>
        /// Caption size in pixels; GetFont uses GraphicsUnit.Pixel, so the size does not change
        /// with the DPI of the target.
        /// </summary>
        private const float FontSize = 11f;

        private readonly AlfaPresentationTreeDiagram diagram;
        /// <summary>
        /// Either supplied by the caller or created lazily over measureBitmap; Dispose tells the
        /// two apart by whether measureBitmap is set.
        /// </summary>
        private Graphics measureGraphics;
        private Bitmap measureBitmap;
        private Font font;
        private StringFormat stringFormat;
        /// <summary>
        /// Set only at the end of MeasureGraph and never cleared, so drawing calls reuse the first
        /// layout; call MeasureGraph again after the diagram changes.
        /// </summary>
        private bool bMeasured;

        /// <summary>
        /// Caption rectangle of each node, keyed by node Id; an empty rectangle means the node has
        /// no caption text.
        /// </summary>
        private readonly Dictionary<int, RectangleF> textRects = new Dictionary<int, RectangleF>();
        /// <summary>
        /// Every node of every root tree, filled by MeasureGraph; links and nodes are drawn in this
        /// order.
        /// </summary>
        private readonly List<POTreeNode> allNodes = new List<POTreeNode>();

        /// <summary>
        /// aMeasureGraphics is used to measure captions; with null the converter measures on a
        /// graphics of its own. A given graphics stays owned by the caller.
        /// </summary>
        public PresentationTreeDiagramConverter(AlfaPresentationTreeDiagram aDiagram, Graphics aMeasureGraphics)
        {
            diagram = aDiagram;
            measureGraphics = aMeasureGraphics;
            stringFormat = new StringFormat(StringFormat.GenericTypographic);
        }

        /// <summary>
        /// One lane per tree level, in level order; filled by MeasureGraph.
        /// </summary>
        public List<TreeLane> Lanes { get; } = new List<TreeLane>();

        /// <summary>
        /// Union of all lane rectangles; known after MeasureGraph.
        /// </summary>
        public RectangleF LaneBoundRect { get; private set; } = RectangleF.Empty;

        /// <summary>
        /// When set, only these nodes (by Id) are drawn, e.g. the nodes of one page tile; null
        /// draws every node.
        /// </summary>
        public Dictionary<int, POTreeNode> LaneObjects { get; set; }

        private float TextSpace
        {
            get { return diagram.IconToTextSpace; }
        }

        /// <summary>
        /// Created on first use and cached until Dispose; uses the model's application font name
        /// when the model source, GUI scheme and AppFont are all present, otherwise Arial.
        /// </summary>
        private Font GetFont()
        {
            if (font == null)
            {
                string name = "Arial";
                AlfaModelSource ms = diagram.ModelSource;
                if (ms != null && ms.GuiScheme != null && ms.GuiScheme.AppFont != null)
                    name = ms.GuiScheme.AppFont.Name;
                font = new Font(name, FontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            }
            return font;
        }

        /// <summary>
        /// A 1x1 bitmap is enough because this graphics is only used for MeasureString, never for
        /// output.
        /// </summary>
        private Graphics GetMeasureGraphics()
        {
            if (measureGraphics == null)
            {
                measureBitmap = new Bitmap(1, 1);
                measureGraphics = Graphics.FromImage(measureBitmap);
            }
            return measureGraphics;
        }

        private static bool IsLabel(POTreeNode aNode)
        {
            return aNode.RenderType == AlfaGuiScheme.RenderType.Label_as_Node;
        }

        /// <summary>
        /// Lays the tree out, sets every node's NodeRect and BoundRect (node plus caption) and
        /// builds the lanes and LaneBoundRect.
        /// </summary>
        public void MeasureGraph()
        {
            // Layout must run first because every rectangle below is derived from the node X/Y it
            // sets; the lists are cleared so that a repeat call does not add nodes twice.
            diagram.PerformLayout();
            allNodes.Clear();
            textRects.Clear();
            Lanes.Clear();
            LaneBoundRect = RectangleF.Empty;

            foreach (POTreeNode root in diagram.RootNodes)
            {
                allNodes.Add(root);
                root.GetAllNodes(allNodes);
            }

            Graphics g = GetMeasureGraphics();
            Font f = GetFont();
            float cr = diagram.NodeRadius;
            bool bVertical = diagram.DrawVertical;

            foreach (POTreeNode node in allNodes)
            {
                RectangleF nodeRect;
                RectangleF textRect;
                // Label nodes are rectangles sized by NodeAsLabelRect and anchored at the node
                // point: centred on X and hanging down when vertical, centred on Y and extending
                // right when horizontal. The caption fills the rectangle less nodePadding on each
                // side.
                if (IsLabel(node))
                {
                    SizeF sz = node.NodeAsLabelRect.Size;
                    nodeRect = bVertical
                        ? new RectangleF(node.X - sz.Width / 2, node.Y, sz.Width, sz.Height)
                        : new RectangleF(node.X, node.Y - sz.Height / 2, sz.Width, sz.Height);
                    textRect = RectangleF.Inflate(nodeRect, -node.nodePadding, -node.nodePadding);
                }
                else
                {
                    // Circle nodes are a square of side 2 × NodeRadius centred on the node point,
                    // so NodeRect is the ellipse's bounding box.
                    nodeRect = new RectangleF(node.X - cr, node.Y - cr, cr * 2, cr * 2);
                    // Captions wrap within the space between two levels.
                    float maxWidth = bVertical ? diagram.NodeSpaceHorz - TextSpace : diagram.NodeSpaceHorz - cr * 2 - TextSpace * 2;
                    if (maxWidth < cr * 2)
                        maxWidth = cr * 2;
                    // The width is rounded up to a whole pixel for MeasureString; an empty caption
                    // measures as zero so the node bounds stay the circle alone.
                    SizeF sz = string.IsNullOrEmpty(node.Text) ? SizeF.Empty : g.MeasureString(node.Text, f, (int)Math.Ceiling(maxWidth), stringFormat);
                    // Vertical captions are centred under the circle, TextSpace below it;
                    // horizontal captions start TextSpace right of the circle and are centred on
                    // its Y.
                    textRect = bVertical
                        ? new RectangleF(node.X - sz.Width / 2, nodeRect.Bottom + TextSpace, sz.Width, sz.Height)
                        : new RectangleF(nodeRect.Right + TextSpace, node.Y - sz.Height / 2, sz.Width, sz.Height);
                }

                node.NodeRect = nodeRect;
                textRects[node.Id] = textRect;
                // Uniting with an empty caption rectangle would stretch the bounds toward its
                // position, so a caption without area is left out.
                node.BoundRect = (textRect.Width > 0 && textRect.Height > 0) ? RectangleF.Union(nodeRect, textRect) : nodeRect;

                // Lanes are indexed by Level; missing levels are created on demand, so a level
                // reached before its lower levels still gets an index, and any level with no nodes
                // stays as an empty lane.
                while (Lanes.Count <= node.Level)
                    Lanes.Add(new TreeLane(Lanes.Count));
                Lanes[node.Level].Add(node);
            }

            // Empty lanes are skipped so that their empty rectangles do not pull the union toward
            // the origin.
            foreach (TreeLane lane in Lanes)
            {
                if (lane.Nodes.Count == 0)
                    continue;
                LaneBoundRect = LaneBoundRect.IsEmpty ? lane.Rectangle : RectangleF.Union(LaneBoundRect, lane.Rectangle);
            }
            bMeasured = true;
        }

        private void EnsureMeasured()
        {
            if (!bMeasured)
                MeasureGraph();
        }

        /// <summary>
        /// Size of the whole diagram: the lane bounds plus the margin on each side.
        /// </summary>
        private Size GetDiagramSize()
        {
            EnsureMeasured();
            RectangleF b = LaneBoundRect;
            // The size is measured from the origin, not from LaneBoundRect's left/top, plus a
            // margin on both sides; e.g. Right 300 and Margin 10 give width 320. The floor of 1
            // keeps bitmap creation from getting a zero size.
            return new Size(Math.Max(1, (int)(b.Right + diagram.Margin * 2)), Math.Max(1, (int)(b.Bottom + diagram.Margin * 2)));
        }

        private bool IsShown(POTreeNode aNode)
        {
            // A null LaneObjects means no tile filter is active, so every node is shown.
            return LaneObjects == null || LaneObjects.ContainsKey(aNode.Id);
        }

        /// <summary>
        /// Link from the parent's node border to the child's node border, drawn as an elbow.
        /// </summary>
        private PointF[] GetLinkPoints(POTreeNode aParent, POTreeNode aChild)
        {
            // Returns four points forming an elbow: out of the parent, across at the midpoint
            // between the two levels, then into the child.
            RectangleF p = aParent.NodeRect;
            RectangleF c = aChild.NodeRect;
            if (diagram.DrawVertical)
            {
                // For a circle the link starts at the bottom of the circle at the centre X; for a
                // label it starts at the rectangle's bottom edge.
                PointF start = new PointF(aParent.X, IsLabel(aParent) ? p.Bottom : aParent.Y + diagram.NodeRadius);
                PointF end = new PointF(aChild.X, c.Top);
                float midY = (start.Y + end.Y) / 2;
                // The bend stays below the parent's caption.
                if (!IsLabel(aParent) && textRects.TryGetValue(aParent.Id, out var tr) && tr.Height > 0)
                    midY = Math.Min(Math.Max(midY, tr.Bottom + 2), end.Y);
                return new[] { start, new PointF(start.X, midY), new PointF(end.X, midY), end };
            }
            else
            {
                PointF start = new PointF(p.Right, aParent.Y);
                PointF end = new PointF(c.Left, aChild.Y);
                float midX = (start.X + end.X) / 2;
                // Same rule for horizontal trees: the vertical segment is kept 2 px right of the
                // parent's caption but never past the child's left edge.
                if (!IsLabel(aParent) && textRects.TryGetValue(aParent.Id, out var tr) && tr.Width > 0)
                    midX = Math.Min(Math.Max(midX, tr.Right + 2), end.X);
                return new[] { start, new PointF(midX, start.Y), new PointF(midX, end.Y), end };
            }
        }

        /// <summary>
        /// Styles other than Dashed and Dotted are drawn solid.
        /// </summary>
        private static DashStyle ToDashStyle(AlfaGuiScheme.LineStyle aStyle)
        {
            switch (aStyle)
            {
                case AlfaGuiScheme.LineStyle.Dashed: return DashStyle.Dash;
                case AlfaGuiScheme.LineStyle.Dotted: return DashStyle.Dot;
                default: return DashStyle.Solid;
            }
        }

        /// <summary>
        /// Links are drawn in a first pass and nodes in a second, so node shapes cover the ends of
        /// the links.
        /// </summary>
        private void Draw(Graphics g)
        {
            Font f = GetFont();
            foreach (POTreeNode node in allNodes)
            {
                foreach (POTreeNode child in node.Nodes)
                {
                    // A link is drawn whenever its child is shown, even if the parent is filtered
                    // out, so a tile still shows the links coming into its nodes.
                    if (!IsShown(child))
                        continue;
                    // Link widths below 1 are raised to 1 so that thin links stay visible.
                    using (Pen pen = new Pen(child.LinkColor, Math.Max(1, child.LinkWeight)) { DashStyle = ToDashStyle(child.LinkStyle) })
                        g.DrawLines(pen, GetLinkPoints(node, child));
                }
            }

            foreach (POTreeNode node in allNodes)
            {
                if (!IsShown(node))
                    continue;
                RectangleF r = node.NodeRect;
                Color back = node.BackColor.IsEmpty ? Color.White : node.BackColor;
                // The selected node's fill is replaced by the system highlight colour.
                if (node == diagram.SelectedNode)
                    back = SystemColors.Highlight;
                using (Brush brush = new SolidBrush(back))
                using (Pen pen = new Pen(node.BorderColor, Math.Max(1, node.NodeBorderWeight)) { DashStyle = ToDashStyle(node.NodeBorderLineStyle) })
                {
                    if (IsLabel(node))
                    {
                        g.FillRectangle(brush, r);
                        g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
                    }
                    else
                    {
                        g.FillEllipse(brush, r);
                        g.DrawEllipse(pen, r);
                    }
                }

                if (!string.IsNullOrEmpty(node.Text) && textRects.TryGetValue(node.Id, out RectangleF tr))
                {
                    using (Brush textBrush = new SolidBrush(node.TextColor))
                    using (StringFormat sf = new StringFormat(stringFormat))
                    {
                        // Circle captions in vertical trees are centred under the node, which
                        // matches how their rectangle was placed in MeasureGraph; all other
                        // captions are left-aligned.
                        sf.Alignment = diagram.DrawVertical && !IsLabel(node) ? StringAlignment.Center : StringAlignment.Near;
                        sf.Trimming = StringTrimming.EllipsisWord;
                        g.DrawString(node.Text, f, textBrush, tr, sf);
                    }
                }
            }
        }

        /// <summary>
        /// A fully transparent diagram background is painted white in raster and metafile output.
        /// </summary>
        private Color GetBackColor()
        {
            return diagram.BackColor.A == 0 ? Color.White : diagram.BackColor;
        }

        /// <summary>
        /// The whole diagram as a bitmap.
        /// </summary>
        public AlfaPOImage GetBitmap()
        {
            Size size = GetDiagramSize();
            Bitmap bitmap;
            // Bitmap creation fails for sizes GDI+ cannot allocate; the cause is logged and
            // replaced by the too-large-image error.
            try
            {
                bitmap = new Bitmap(size.Width, size.Height);
            }
            catch (Exception oe)
            {
                LogHelper.WriteDebug(LogSubjects.Error, oe.Message, oe);
                throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
            }

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                using (Brush brush = new SolidBrush(GetBackColor()))
                    g.FillRectangle(brush, 0, 0, size.Width, size.Height);
                Draw(g);
            }
            return new AlfaPOImage(bitmap);
        }

        /// <summary>
        /// The part of the diagram of aSize that starts at aPosition, as a bitmap; the counterpart
        /// of GetMetafile.
        /// </summary>
        public AlfaPOImage GetBitmap(Size aSize, Point aPosition)
        {
            EnsureMeasured();
            Bitmap bitmap;
            try
            {
                bitmap = new Bitmap(aSize.Width, aSize.Height);
            }
            catch (Exception oe)
            {
                LogHelper.WriteDebug(LogSubjects.Error, oe.Message, oe);
                throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
            }

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // The background is filled in tile coordinates before the transform, so it covers
                // the whole tile.
                Rectangle drect = new Rectangle(0, 0, aSize.Width, aSize.Height);
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                using (Brush brush = new SolidBrush(GetBackColor()))
                    g.FillRectangle(brush, drect);
                g.SetClip(drect);
                // Shifts the diagram so that aPosition lands at the tile's top-left corner; e.g.
                // position (500, 0) with size 400 × 300 shows diagram X 500 to 900.
                g.TranslateTransform(-aPosition.X, -aPosition.Y);
                Draw(g);
            }
            return new AlfaPOImage(bitmap);
        }

        /// <summary>
        /// The part of the diagram of aSize that starts at aPosition, as a metafile; with
        /// LaneObjects set only those nodes are drawn.
        /// </summary>
        public AlfaPOImage GetMetafile(Size aSize, Point aPosition)
        {
            EnsureMeasured();
            AlfaPOImage img = null;
            // The metafile needs a reference device context; a graphics for the screen supplies
            // it, and the finally block releases the DC and disposes the graphics even if drawing
            // throws.
            Graphics refGraph = Graphics.FromHwnd(IntPtr.Zero);
            IntPtr hdc = IntPtr.Zero;
            try
            {
                hdc = refGraph.GetHdc();
                Rectangle drect = new Rectangle(0, 0, aSize.Width, aSize.Height);
                // The frame rectangle comes from GetMetafileScaledRectangle in the base class;
                // EmfPlusDual records both EMF+ and plain EMF records.
                Metafile meta = new Metafile(hdc, GetMetafileScaledRectangle(drect), MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
                img = new AlfaPOImage(meta);
                using (Graphics g = Graphics.FromImage(meta))
                {
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    using (Brush brush = new SolidBrush(GetBackColor()))
                        g.FillRectangle(brush, drect);
                    g.SetClip(drect);
                    g.TranslateTransform(-aPosition.X, -aPosition.Y);
                    Draw(g);
                }
            }
            finally
            {
                if (hdc != IntPtr.Zero)
                    refGraph.ReleaseHdc(hdc);
                refGraph.Dispose();
            }
            return img;
        }

        /// <summary>
        /// ".emf" gives a metafile of the whole diagram, any other extension a bitmap.
        /// </summary>
        public AlfaPOImage GetImage(string anExt)
        {
            // The extension is compared without regard to case; the metafile covers the whole
            // diagram from the origin.
            if (string.Equals(anExt, ".emf", StringComparison.OrdinalIgnoreCase))
                return GetMetafile(GetDiagramSize(), Point.Empty);
            return GetBitmap();
        }

        private static string Num(float aValue)
        {
            // Invariant culture keeps the decimal point a dot as SVG requires, and at most two
            // decimals are written: 4 gives "4", 3.5 gives "3.5".
            return aValue.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static string SvgColor(Color aColor)
        {
            // Alpha is dropped from visible colours, so ARGB (128, 255, 0, 128) gives "#FF0080";
            // empty or fully transparent colours give "none".
            return aColor.IsEmpty || aColor.A == 0 ? "none" : "#" + aColor.R.ToString("X2") + aColor.G.ToString("X2") + aColor.B.ToString("X2");
        }

        /// <summary>
        /// Fills anSvg with the diagram: links as polylines, nodes as circles or rectangles with
        /// their captions, each node group carrying its id and tooltip.
        /// </summary>
        public void CreateSVG(HtmlGenericControl anSvg)
        {
            Size size = GetDiagramSize();
            anSvg.SetSVGNameSpaceAttributes();
            anSvg.Attributes["width"] = size.Width.ToString(CultureInfo.InvariantCulture);
            anSvg.Attributes["height"] = size.Height.ToString(CultureInfo.InvariantCulture);
            anSvg.Attributes["viewBox"] = "0 0 " + size.Width.ToString(CultureInfo.InvariantCulture) + " " + size.Height.ToString(CultureInfo.InvariantCulture);

            // The background rectangle is written only for a non-transparent colour, so unlike the
            // bitmap the SVG stays transparent otherwise.
            if (diagram.BackColor.A != 0)
            {
                HtmlGenericControl back = anSvg.CreateControl("rect");
                back.Attributes["width"] = "100%";
                back.Attributes["height"] = "100%";
                back.Attributes["fill"] = SvgColor(diagram.BackColor);
            }

            foreach (POTreeNode node in allNodes)
            {
                foreach (POTreeNode child in node.Nodes)
                {
                    if (!IsShown(child))
                        continue;
                    HtmlGenericControl line = anSvg.CreateControl("polyline");
                    // The same elbow points as the raster output, written as "x,y" pairs separated
                    // by spaces; the link's dash style is not written.
                    line.Attributes["points"] = string.Join(" ", GetLinkPoints(node, child).Select(p => Num(p.X) + "," + Num(p.Y)));
                    line.Attributes["fill"] = "none";
                    line.Attributes["stroke"] = SvgColor(child.LinkColor);
                    line.Attributes["stroke-width"] = Math.Max(1, child.LinkWeight).ToString(CultureInfo.InvariantCulture);
                }
            }

            Font f = GetFont();
            foreach (POTreeNode node in allNodes)
            {
                if (!IsShown(node))
                    continue;
                HtmlGenericControl grp = anSvg.CreateControl("g");
                // The "node_" prefix plus the Id makes each group addressable in the SVG document.
                grp.Attributes["id"] = "node_" + node.Id.ToString(CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(node.Tooltip))
                    grp.CreateControl("title").InnerText = node.Tooltip;

                RectangleF r = node.NodeRect;
                Color back = node.BackColor.IsEmpty ? Color.White : node.BackColor;
                HtmlGenericControl shape;
                if (IsLabel(node))
                {
                    shape = grp.CreateControl("rect");
                    shape.Attributes["x"] = Num(r.X);
                    shape.Attributes["y"] = Num(r.Y);
                    shape.Attributes["width"] = Num(r.Width);
                    shape.Attributes["height"] = Num(r.Height);
                }
                else
                {
                    shape = grp.CreateControl("circle");
                    shape.Attributes["cx"] = Num(node.X);
                    shape.Attributes["cy"] = Num(node.Y);
                    // Circles use the diagram radius around the node point, which is the same
                    // geometry as NodeRect.
                    shape.Attributes["r"] = Num(diagram.NodeRadius);
                }
                shape.Attributes["fill"] = SvgColor(back);
                shape.Attributes["stroke"] = SvgColor(node.BorderColor);
                shape.Attributes["stroke-width"] = Math.Max(1, node.NodeBorderWeight).ToString(CultureInfo.InvariantCulture);

                if (!string.IsNullOrEmpty(node.Text) && textRects.TryGetValue(node.Id, out RectangleF tr))
                {
                    bool bCentered = diagram.DrawVertical && !IsLabel(node);
                    HtmlGenericControl text = grp.CreateControl("text");
                    text.Attributes["x"] = Num(bCentered ? tr.X + tr.Width / 2 : tr.X);
                    // SVG places text by its baseline, so the top of the caption rectangle is
                    // moved down by one font size; the caption is written as a single text element
                    // without the wrap width used for measuring.
                    text.Attributes["y"] = Num(tr.Y + f.Size);
                    text.Attributes["font-family"] = f.Name;
                    text.Attributes["font-size"] = Num(f.Size) + "px";
                    text.Attributes["fill"] = SvgColor(node.TextColor);
                    if (bCentered)
                        text.Attributes["text-anchor"] = "middle";
                    text.InnerText = node.Text;
                }
            }
        }

        /// <summary>
        /// The string format and font are always created by the converter and are always disposed
        /// here; the measuring graphics is disposed only when measureBitmap shows that the
        /// converter created it.
        /// </summary>
        public void Dispose()
        {
            if (measureBitmap != null)
            {
                // Only a graphics made here is disposed; one passed in belongs to the caller.
                measureGraphics?.Dispose();
                measureGraphics = null;
                measureBitmap.Dispose();
                measureBitmap = null;
            }
            font?.Dispose();
            font = null;
            stringFormat?.Dispose();
            stringFormat = null;
        }
    }
}
