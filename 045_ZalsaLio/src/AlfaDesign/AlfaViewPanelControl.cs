/*
 * Provides a double-buffered panel base with zero margin, no padding and no frame, plus helpers
 * that draw style-driven text and per-side borders. Each side's border is drawn as Border
 * one-pixel lines stepping inward from that edge. A side is drawn only when the invalidated clip
 * rectangle reaches that edge, and each line is clamped to the clipped span. AlfaSimplePanel takes
 * its style from Tag and draws borders after the base paint, and it also offers a dotted gray
 * design outline that it does not call itself.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
    public class AlfaViewPanelControl : Panel
    {
        private Size lastSize = new Size(0, 0);
        public AlfaViewPanelControl()
        {
            this.Margin = new Padding(0);
            this.Padding = new Padding();
            this.BorderStyle = BorderStyle.None;
            this.DoubleBuffered = true;
        }
        /// <summary>
        /// Unlike the table layout's MeasureText, this honours Bottom and Right alignment. A
        /// failure to create the font or draw is logged rather than thrown, and the font is always
        /// disposed.
        /// </summary>
        protected virtual void DrawText(PaintEventArgs e, AlfaControlStyle aStyle, String aText, Rectangle aRect)
        {
            TextFormatFlags flags = TextFormatFlags.ExpandTabs | TextFormatFlags.WordBreak | TextFormatFlags.NoClipping | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding;
            switch (aStyle.Font.VerAlign)
            {
                case VerAlignment.Top:
                    flags |= TextFormatFlags.Top;
                    break;
                case VerAlignment.Center:
                    flags |= TextFormatFlags.VerticalCenter;
                    break;
                case VerAlignment.Bottom:
                    flags |= TextFormatFlags.Bottom;
                    break;
            }
            switch (aStyle.Font.HorAlign)
            {
                case HorAlignment.Left:
                    flags |= TextFormatFlags.Left;
                    break;
                case HorAlignment.Center:
                    flags |= TextFormatFlags.HorizontalCenter;
                    break;
                case HorAlignment.Right:
                    flags |= TextFormatFlags.Right;
                    break;
            }
            Font font = null;
            try
            {
                font = aStyle.Font.CreateFont();
                TextRenderer.DrawText(e.Graphics, aText, font, aRect, aStyle.Font.Color, aStyle.BgColor, flags);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
            finally
            {
                if (font != null)
                {
                    font.Dispose();
                }
            }
        }
        protected virtual void DrawBorders(PaintEventArgs e, AlfaControlStyle aStyle)
        {
            try
            {
                Rectangle clipRect = new Rectangle(0, 0, this.Width, this.Height);
                // A width of 0 or less draws nothing for that side.
                if (aStyle.BorderLeft.Border >= 1)
                {
                    // A partial repaint that does not reach the left edge skips that border, which
                    // lies outside the invalidated area.
                    if (e.ClipRectangle.X <= 0)
                    {
                        Pen pen = new Pen(aStyle.BorderLeft.Color, 1.0f);
                        int nTop = Math.Max(0, e.ClipRectangle.Top);
                        // Clamped to Height - 1 so the line stays inside the control even when the
                        // clip rectangle goes past the bottom.
                        int nBottom = Math.Min(this.Height - 1, e.ClipRectangle.Bottom);
                        for (int x = 0; x < aStyle.BorderLeft.Border; x++)
                        {
                            e.Graphics.DrawLine(pen, x, nTop, x, nBottom);
                        }
                        pen.Dispose();
                    }
                }
                if (aStyle.BorderRight.Border >= 1)
                {
                    if (e.ClipRectangle.Right >= this.Width)
                    {
                        Pen pen = new Pen(aStyle.BorderRight.Color, 1.0f);
                        int nTop = Math.Max(0, e.ClipRectangle.Top);
                        int nBottom = Math.Min(this.Height - 1, e.ClipRectangle.Bottom);
                        for (int x = 0; x < aStyle.BorderRight.Border; x++)
                        {
                            // For example, Border 3 on a 100-pixel-wide control draws lines at x =
                            // 99, 98 and 97.
                            e.Graphics.DrawLine(pen, this.Width - 1 - x, nTop, this.Width - 1 - x, nBottom);
                        }
                        pen.Dispose();
                    }
                }
                if (aStyle.BorderTop.Border >= 1)
                {
                    if (e.ClipRectangle.Y <= 0)
                    {
                        Pen pen = new Pen(aStyle.BorderTop.Color, 1.0f);
                        int nLeft = Math.Max(0, e.ClipRectangle.Left);
                        int nRight = Math.Min(this.Width - 1, e.ClipRectangle.Right);
                        for (int x = 0; x < aStyle.BorderTop.Border; x++)
                        {
                            e.Graphics.DrawLine(pen, nLeft, x, nRight, x);
                        }
                        pen.Dispose();
                    }
                }
                if (aStyle.BorderBottom.Border >= 1)
                {
                    if (e.ClipRectangle.Bottom >= this.Height)
                    {
                        Pen pen = new Pen(aStyle.BorderBottom.Color, 1.0f);
                        int nLeft = Math.Max(0, e.ClipRectangle.Left);
                        int nRight = Math.Min(this.Width - 1, e.ClipRectangle.Right);
                        for (int x = 0; x < aStyle.BorderBottom.Border; x++)
                        {
                            // Bottom lines step upward from Height - 1 in the same way the right
                            // border steps leftward.
                            e.Graphics.DrawLine(pen, nLeft, this.Height - 1 - x, nRight, this.Height - 1 - x);
                        }
                        pen.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
        }
    }
    public class AlfaSimplePanel : AlfaViewPanelControl
    {
        public AlfaSimplePanel()
        {
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Tag must be null or an IAlfaStyle; any other object makes this cast throw
            // InvalidCastException. With a null Tag only the base paint runs.
            IAlfaStyle style = (IAlfaStyle)this.Tag;
            if (style == null)
            {
                return;
            }
            this.DrawBorders(e, style.Style);
        }
        /// <summary>
        /// Draws a one-pixel dotted gray outline along every edge that the clip rectangle reaches.
        /// It ignores the style's border widths and colours, and nothing in this class calls it.
        /// </summary>
        protected virtual void DrawDesignBorders(PaintEventArgs e)
        {
            try
            {
                Rectangle clipRect = new Rectangle(0, 0, this.Width, this.Height);

                Pen pen = new Pen(Color.Gray, 1.0f);
                pen.DashStyle = DashStyle.Dot;
                if (e.ClipRectangle.X <= 0)
                {
                    int nTop = Math.Max(0, e.ClipRectangle.Top);
                    int nBottom = Math.Min(this.Height - 1, e.ClipRectangle.Bottom);
                    e.Graphics.DrawLine(pen, 0, nTop, 0, nBottom);
                }
                if (e.ClipRectangle.Right >= this.Width)
                {
                    int nTop = Math.Max(0, e.ClipRectangle.Top);
                    int nBottom = Math.Min(this.Height - 1, e.ClipRectangle.Bottom);
                    e.Graphics.DrawLine(pen, this.Width - 1, nTop, this.Width - 1, nBottom);
                }

                if (e.ClipRectangle.Y <= 0)
                {
                    int nLeft = Math.Max(0, e.ClipRectangle.Left);
                    int nRight = Math.Min(this.Width - 1, e.ClipRectangle.Right);
                    e.Graphics.DrawLine(pen, nLeft, 0, nRight, 0);
                }
                if (e.ClipRectangle.Bottom >= this.Height)
                {
                    int nLeft = Math.Max(0, e.ClipRectangle.Left);
                    int nRight = Math.Min(this.Width - 1, e.ClipRectangle.Right);
                    e.Graphics.DrawLine(pen, nLeft, this.Height - 1, nRight, this.Height - 1);
                }
                // The single pen is shared by all four sides and disposed after them, but an
                // exception before this point leaves it undisposed.
                pen.Dispose();
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
        }
    }
}
