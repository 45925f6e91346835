using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;

using QuanoLix;

using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Legend of a presentation object: groups of items stacked vertically, drawn as an image or
    /// rendered as an HTML table.
    /// </summary>
    public partial class AlfaPOLegend : AlfaPOLegendBase
    {
        private readonly AlfaPresentationObject presObject;
        private readonly AlfaPOLegendGroupArray groups = new AlfaPOLegendGroupArray();

        public AlfaPOLegend(AlfaPresentationObject aPresObject)
        {
            presObject = aPresObject;
        }

        public AlfaPresentationObject PresObject { get { return presObject; } }

        /// <summary>
        /// The model source of the presentation object, or null without one.
        /// </summary>
        public AlfaModelSource ModelSource { get { return presObject != null ? presObject.ModelSource : null; } }

        public AlfaPOLegendGroupArray Groups { get { return groups; } }

        /// <summary>A note the report gives the legend (e.g. what an item's height stands for).</summary>
        public string NoteText { get; set; } = "";

        /// <summary>
        /// True when no group holds an item.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                foreach (AlfaPOLegendGroup group in groups)
                {
                    if (group.Items.Count > 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// When set, HTML rendering embeds SVG samples inline instead of bitmaps.
        /// </summary>
        public bool SvgRender { get; set; }

        /// <summary>
        /// Render info used for the SVG of presentation-object items.
        /// </summary>
        public NodeImageRenderInfo ImageRenderInfo { get; set; }

        public AlfaPOLegendGroup CreateGroup()
        {
            return CreateGroup("");
        }

        public AlfaPOLegendGroup CreateGroup(string aText)
        {
            AlfaPOLegendGroup group = new AlfaPOLegendGroup(this);
            group.Text = aText;
            groups.Add(group);
            return group;
        }

        /// <summary>
        /// Measures the groups, stacks them top to bottom (side by side when Layout is Horizontal) and places them. Returns the size of the
        /// whole legend; an empty legend gives Size.Empty.
        /// </summary>
        public Size ComputeLayout(Graphics graph)
        {
            if (groups.Count == 0)
            {
                width = 0;
                height = 0;
                return Size.Empty;
            }
            int w = 0;
            int cy = padding;
            int cx = padding;
            int h = 0;
            foreach (AlfaPOLegendGroup group in groups)
            {
                Size groupSize = group.ComputeLayout(graph);
                if (Layout == AlfaPOLegendLayoutType.Horizontal)
                {
                    group.SetLocation(cx, padding);
                    cx += groupSize.Width;
                    h = Math.Max(h, groupSize.Height);
                    continue;
                }
                group.SetLocation(padding, cy);
                cy += groupSize.Height;
                w = Math.Max(w, groupSize.Width);
            }
            if (Layout == AlfaPOLegendLayoutType.Horizontal)
            {
                w = cx - padding;
                cy = padding + h;
            }
            width = w + 2 * padding;
            height = cy + padding;
            return new Size(width, height);
        }

        /// <summary>
        /// Draws the legend at the positions of the last ComputeLayout.
        /// </summary>
        internal void Draw(Graphics graph, AlfaModelSource ms)
        {
            using (SolidBrush brush = new SolidBrush(BackgroundColor))
            {
                graph.FillRectangle(brush, 0, 0, width, height);
            }
            foreach (AlfaPOLegendGroup group in groups)
            {
                group.Draw(graph, ms);
            }
        }

        /// <summary>
        /// Returns the legend as a new bitmap (the caller disposes it), measured with the given
        /// graphics; null when the legend is empty.
        /// </summary>
        public Image GetImage(Graphics aGraph, AlfaModelSource ms)
        {
            Size size = ComputeLayout(aGraph);
            if (size.Width <= 0 || size.Height <= 0)
            {
                return null;
            }
            Bitmap bmp = new Bitmap(size.Width, size.Height);
            using (Graphics graph = Graphics.FromImage(bmp))
            {
                graph.SmoothingMode = SmoothingMode.HighQuality;
                graph.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                Draw(graph, ms);
            }
            return bmp;
        }

        /// <summary>
        /// Returns the legend as a new bitmap (the caller disposes it) enlarged by aScale, e.g. the
        /// ratio of a print resolution to the 96 dpi screen: it is measured at screen resolution
        /// and drawn scaled. Null when the legend is empty or aScale is not positive.
        /// </summary>
        public Image GetImage(AlfaModelSource ms, float aScale)
        {
            if (aScale <= 0)
            {
                return null;
            }
            Size size;
            using (Bitmap measureBmp = new Bitmap(1, 1))
            using (Graphics measureGraph = Graphics.FromImage(measureBmp))
            {
                size = ComputeLayout(measureGraph);
            }
            if (size.Width <= 0 || size.Height <= 0)
            {
                return null;
            }
            int w = Math.Max(1, (int)Math.Ceiling(size.Width * aScale));
            int h = Math.Max(1, (int)Math.Ceiling(size.Height * aScale));
            Bitmap bmp = new Bitmap(w, h);
            using (Graphics graph = Graphics.FromImage(bmp))
            {
                graph.SmoothingMode = SmoothingMode.HighQuality;
                graph.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                graph.ScaleTransform(aScale, aScale);
                Draw(graph, ms);
            }
            return bmp;
        }

        /// <summary>
        /// A table with the rows of all groups.
        /// </summary>
        public OutlineControl CreateHtmlControls()
        {
            OutlineControl table = new OutlineControl("table");
            table.Attributes["cellspacing"] = "0px";
            table.Attributes["cellpadding"] = "0px";
            table.BackColor = BackgroundColor;
            foreach (AlfaPOLegendGroup group in groups)
            {
                group.CreateHtmlControls(table);
            }
            ApplyVisibleSize(table);
            return table;
        }

        public void RenderHtml(TextWriter wr)
        {
            CreateHtmlControls().RenderHtml(wr);
        }

        public override void Dispose()
        {
            base.Dispose();
            foreach (AlfaPOLegendGroup group in groups)
            {
                group.Dispose();
            }
            groups.Clear();
        }
    }
}
