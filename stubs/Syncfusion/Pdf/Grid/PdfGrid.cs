// Stand-in for Syncfusion PDF's PdfGrid (not served by NuGet): a table of text cells drawn on a
// page; columns share the page's client width equally. Only the members this product calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using PdfSharp.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Grid
{
    /// <summary>
    /// Lays out each row in two passes: each cell's text is wrapped to the column width less 3
    /// points of padding per side, and the tallest cell sets the row height. The second pass places
    /// the text by its alignment and draws each cell's borders, using a 1-point black pen when the
    /// cell has no borders. Rows run straight down from y and never continue on a new page, unlike
    /// Syncfusion, whose grid paginates by default.
    /// </summary>
    public class PdfGrid
    {
        private const float CellPadding = 3f;

        public PdfGrid()
        {
            Columns = new PdfGridColumnCollection();
            Rows = new PdfGridRowCollection(this);
        }

        public PdfGridColumnCollection Columns { get; }

        public PdfGridRowCollection Rows { get; }

        /// <summary>Draws the grid with its top-left corner at (x, y) of the page's client area.</summary>
        public void Draw(PdfPage page, float x, float y)
        {
            XGraphics g = page.Graphics.X;
            int columns = Math.Max(1, Columns.Count);
            float width = page.GetClientSize().Width - x;
            float colWidth = width / columns;
            float top = y;
            foreach (PdfGridRow row in Rows)
            {
                var lines = new List<List<string>>();
                float rowHeight = 0f;
                for (int c = 0; c < columns; c++)
                {
                    PdfGridCell cell = row.Cells[c];
                    XFont font = CellFont(cell);
                    List<string> wrapped = TextLayout.Wrap(g, Convert.ToString(cell.Value) ?? string.Empty, font, colWidth - 2 * CellPadding,
                        cell.Style?.StringFormat?.WordWrap != PdfWordWrapType.None);
                    lines.Add(wrapped);
                    rowHeight = Math.Max(rowHeight, (float)(wrapped.Count * font.GetHeight()) + 2 * CellPadding);
                }
                for (int c = 0; c < columns; c++)
                {
                    PdfGridCell cell = row.Cells[c];
                    XFont font = CellFont(cell);
                    float left = x + c * colWidth;
                    PdfStringFormat format = cell.Style?.StringFormat ?? new PdfStringFormat();
                    double textHeight = lines[c].Count * font.GetHeight();
                    double ty = top + CellPadding;
                    if (format.LineAlignment == PdfVerticalAlignment.Middle)
                    {
                        ty = top + (rowHeight - textHeight) / 2;
                    }
                    else if (format.LineAlignment == PdfVerticalAlignment.Bottom)
                    {
                        ty = top + rowHeight - CellPadding - textHeight;
                    }
                    foreach (string line in lines[c])
                    {
                        double w = g.MeasureString(line, font).Width;
                        double tx = left + CellPadding;
                        if (format.Alignment == PdfTextAlignment.Center)
                        {
                            tx = left + (colWidth - w) / 2;
                        }
                        else if (format.Alignment == PdfTextAlignment.Right)
                        {
                            tx = left + colWidth - CellPadding - w;
                        }
                        g.DrawString(line, font, XBrushes.Black, tx, ty, XStringFormats.TopLeft);
                        ty += font.GetHeight();
                    }
                    PdfBorders b = cell.Style?.Borders ?? new PdfBorders { All = new PdfPen(Color.Black, 1f) };
                    DrawLine(g, b.Top, left, top, left + colWidth, top);
                    DrawLine(g, b.Bottom, left, top + rowHeight, left + colWidth, top + rowHeight);
                    DrawLine(g, b.Left, left, top, left, top + rowHeight);
                    DrawLine(g, b.Right, left + colWidth, top, left + colWidth, top + rowHeight);
                }
                top += rowHeight;
            }
        }

        private static void DrawLine(XGraphics g, PdfPen pen, double x1, double y1, double x2, double y2)
        {
            if (pen != null && pen.Width > 0)
            {
                g.DrawLine(pen.ToXPen(), x1, y1, x2, y2);
            }
        }

        private static XFont CellFont(PdfGridCell cell)
        {
            return cell.Style?.Font?.XFont ?? new XFont("Helvetica", 8);
        }
    }
}
