// Helper of the DocToPDFConverter stand-in (not a Syncfusion type): a plain flow layout of the
// document tree. Paragraphs wrap at word boundaries, pictures keep their set size, table rows
// move to the next page as a whole, and footers and headers are drawn on every page of their section.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.DocToPDFConverter
{
    internal class WordLayoutRenderer
    {
        private const string PageFieldMark = "\u0001PAGE\u0001";
        private readonly PdfDocument pdf;
        private readonly Dictionary<string, XFont> fonts = new Dictionary<string, XFont>();
        private readonly List<KeyValuePair<PdfPage, WSection>> pages = new List<KeyValuePair<PdfPage, WSection>>();
        private PdfPage page;
        private WSection section;
        private float y;
        private float clientWidth;
        private float clientHeight;

        internal WordLayoutRenderer(PdfDocument pdf)
        {
            this.pdf = pdf;
        }

        private XGraphics G => page.Graphics.X;

        internal void Render(WordDocument document)
        {
            FontResolver.Ensure();
            foreach (WSection s in document.Sections)
            {
                WSection previous = section;
                section = s;
                WPageSetup ps = s.PageSetup;
                bool samePage = previous != null && previous.PageSetup.PageSize == ps.PageSize;
                if (page == null || s.BreakCode != SectionBreakCode.NoBreak || !samePage)
                {
                    NewPage();
                }
                RenderBody(s.Body, 0f, clientWidth);
            }
            if (page == null)
            {
                section = new WSection(document);
                NewPage();
            }
            for (int i = 0; i < pages.Count; i++)
            {
                page = pages[i].Key;
                WSection s = pages[i].Value;
                // Only the section's Header and Footer are drawn, the same on every page;
                // Syncfusion's converter also uses the first-page and even-page headers and
                // footers when a section turns them on.
                DrawHeaderFooter(s.HeadersFooters.Header, true, i + 1);
                DrawHeaderFooter(s.HeadersFooters.Footer, false, i + 1);
            }
        }

        private void NewPage()
        {
            WPageSetup ps = section.PageSetup;
            pdf.PageSettings.Width = ps.PageSize.Width;
            pdf.PageSettings.Height = ps.PageSize.Height;
            pdf.PageSettings.Orientation = ps.PageSize.Width > ps.PageSize.Height ? PdfPageOrientation.Landscape : PdfPageOrientation.Portrait;
            pdf.PageSettings.SetMargins(ps.Margins.Left, ps.Margins.Top, ps.Margins.Right, ps.Margins.Bottom);
            page = pdf.Pages.Add();
            pages.Add(new KeyValuePair<PdfPage, WSection>(page, section));
            clientWidth = ps.ClientWidth;
            clientHeight = ps.PageSize.Height - ps.Margins.Top - ps.Margins.Bottom;
            y = 0f;
        }

        private void DrawHeaderFooter(HeaderFooter body, bool header, int pageNumber)
        {
            if (body.ChildEntities.Count == 0)
            {
                return;
            }
            MarginsF m = section.PageSetup.Margins;
            var lines = new List<Line>();
            foreach (WParagraph p in body.Paragraphs)
            {
                lines.AddRange(LayoutParagraph(p, clientWidth));
            }
            float height = lines.Sum(l => l.Height);
            WPageSetup ps = section.PageSetup;
            float top = header ? -m.Top / 2f : ps.PageSize.Height - m.Top - m.Bottom + m.Bottom / 2f - height;
            foreach (Line line in lines)
            {
                DrawLine(line, 0f, top, clientWidth, pageNumber);
                top += line.Height;
            }
        }

        private void RenderBody(WTextBody body, float x, float width)
        {
            foreach (Entity e in body.ChildEntities.ToList())
            {
                if (e is WParagraph p)
                {
                    foreach (Line line in LayoutParagraph(p, width))
                    {
                        if (line.PageBreakBefore)
                        {
                            NewPage();
                        }
                        if (y + line.Height > clientHeight && y > 0f)
                        {
                            NewPage();
                        }
                        DrawLine(line, x, y, width, pages.Count);
                        y += line.Height;
                    }
                    if (p.ParagraphFormat.PageBreakAfter)
                    {
                        NewPage();
                    }
                }
                else if (e is WTable t)
                {
                    RenderTable(t, x, width);
                }
            }
        }

        private void RenderTable(WTable table, float x, float width)
        {
            List<WTableRow> headers = table.Rows.TakeWhile(r => r.IsHeader).ToList();
            foreach (WTableRow row in table.Rows)
            {
                float height = RowHeight(row, width, out List<CellBox> cells);
                if (y + height > clientHeight && y > 0f)
                {
                    NewPage();
                    if (!row.IsHeader)
                    {
                        // Header rows are repeated at the top of each further page of the table.
                        foreach (WTableRow h in headers)
                        {
                            float hh = RowHeight(h, width, out List<CellBox> hcells);
                            DrawRow(table, h, hcells, x, hh);
                        }
                    }
                }
                DrawRow(table, row, cells, x, height);
            }
        }

        private float RowHeight(WTableRow row, float width, out List<CellBox> cells)
        {
            cells = LayoutRow(row, width);
            float height = cells.Count == 0 ? 0f : cells.Max(c => c.ContentHeight);
            if (row.Height > 0f)
            {
                height = row.HeightType == TableRowHeightType.Exactly ? row.Height : Math.Max(height, row.Height);
            }
            return height;
        }

        private void DrawRow(WTable table, WTableRow row, List<CellBox> cells, float x, float height)
        {
            foreach (CellBox c in cells)
            {
                DrawCell(c, table, row, x, y, height);
            }
            y += height;
        }

        private List<CellBox> LayoutRow(WTableRow row, float width)
        {
            List<WTableCell> cells = row.Cells.ToList();
            float total = cells.Sum(c => c.Width);
            float scale = total > 0f && total > width ? width / total : 1f;
            float equal = cells.Count > 0 ? width / cells.Count : 0f;
            var boxes = new List<CellBox>();
            float left = 0f;
            for (int i = 0; i < cells.Count; i++)
            {
                WTableCell c = cells[i];
                float w = total > 0f ? c.Width * scale : equal;
                if (c.CellFormat.HorizontalMerge == CellMerge.Continue && boxes.Count > 0)
                {
                    boxes[boxes.Count - 1].Width += w;
                    left += w;
                    continue;
                }
                boxes.Add(new CellBox { Cell = c, Left = left, Width = w });
                left += w;
            }
            foreach (CellBox b in boxes)
            {
                Paddings pad = b.Cell.CellFormat.Paddings;
                float inner = b.Cell.CellFormat.TextWrap ? Math.Max(1f, b.Width - pad.Left - pad.Right) : float.MaxValue;
                b.Lines = LayoutCellBody(b.Cell, inner);
                b.ContentHeight = b.Lines.Sum(l => l.Height) + pad.Top + pad.Bottom;
            }
            return boxes;
        }

        private List<Line> LayoutCellBody(WTextBody body, float width)
        {
            var lines = new List<Line>();
            foreach (Entity e in body.ChildEntities)
            {
                if (e is WParagraph p)
                {
                    lines.AddRange(LayoutParagraph(p, width));
                }
                else if (e is WTable t)
                {
                    // A table inside a cell is shown row by row, its cells separated by a bar.
                    foreach (WTableRow r in t.Rows)
                    {
                        // Syncfusion's converter lays out a nested table with its own cells and
                        // borders; here it becomes one plain paragraph a row, so its formatting,
                        // widths and borders are lost.
                        var flat = new WParagraph(body.Document);
                        flat.AppendText(string.Join(" | ", r.Cells.Select(c => string.Join(" ", c.Paragraphs.Select(x => x.Text)))));
                        lines.AddRange(LayoutParagraph(flat, width));
                    }
                }
            }
            return lines;
        }

        private void DrawCell(CellBox box, WTable table, WTableRow row, float x, float top, float height)
        {
            CellFormat cf = box.Cell.CellFormat;
            float left = x + box.Left;
            if (!cf.BackColor.IsEmpty && cf.BackColor.A > 0)
            {
                G.DrawRectangle(new XSolidBrush(ToX(cf.BackColor)), left, top, box.Width, height);
            }
            Paddings pad = cf.Paddings;
            float contentHeight = box.Lines.Sum(l => l.Height);
            float ty = top + pad.Top;
            if (cf.VerticalAlignment == DocIO.DLS.VerticalAlignment.Middle)
            {
                ty = top + (height - contentHeight) / 2f;
            }
            else if (cf.VerticalAlignment == DocIO.DLS.VerticalAlignment.Bottom)
            {
                ty = top + height - pad.Bottom - contentHeight;
            }
            foreach (Line line in box.Lines)
            {
                DrawLine(line, left + pad.Left, ty, box.Width - pad.Left - pad.Right, pages.Count);
                ty += line.Height;
            }
            DrawBorder(PickBorder(cf.Borders.Top, row.RowFormat.Borders.Top, table.TableFormat.Borders.Top), left, top, left + box.Width, top);
            DrawBorder(PickBorder(cf.Borders.Bottom, row.RowFormat.Borders.Bottom, table.TableFormat.Borders.Bottom), left, top + height, left + box.Width, top + height);
            DrawBorder(PickBorder(cf.Borders.Left, row.RowFormat.Borders.Left, table.TableFormat.Borders.Left), left, top, left, top + height);
            DrawBorder(PickBorder(cf.Borders.Right, row.RowFormat.Borders.Right, table.TableFormat.Borders.Right), left + box.Width, top, left + box.Width, top + height);
        }

        private static Border PickBorder(params Border[] candidates)
        {
            return candidates.FirstOrDefault(b => b.BorderType != BorderStyle.None && b.BorderType != BorderStyle.Cleared);
        }

        private void DrawBorder(Border b, float x1, float y1, float x2, float y2)
        {
            if (b == null)
            {
                return;
            }
            float w = b.LineWidth > 0f ? b.LineWidth : 0.5f;
            var pen = new XPen(ToX(b.Color.IsEmpty ? Color.Black : b.Color), w);
            if (b.BorderType == BorderStyle.Dot)
            {
                pen.DashStyle = XDashStyle.Dot;
            }
            else if (b.BorderType == BorderStyle.DashLargeGap || b.BorderType == BorderStyle.DashSmallGap)
            {
                pen.DashStyle = XDashStyle.Dash;
            }
            G.DrawLine(pen, x1, y1, x2, y2);
        }

        private List<Line> LayoutParagraph(WParagraph p, float width)
        {
            WParagraphFormat pf = p.ParagraphFormat;
            float indent = pf.LeftIndent;
            width = Math.Max(1f, width - pf.LeftIndent - pf.RightIndent);
            var lines = new List<Line>();
            var current = new Line { Alignment = pf.HorizontalAlignment };
            XFont defaultFont = Font(new WCharacterFormat(p.Document));

            void Finish(bool force)
            {
                if (current.Pieces.Count == 0 && !force)
                {
                    return;
                }
                float natural = current.Pieces.Count == 0 ? (float)defaultFont.GetHeight() : current.Pieces.Max(x => x.Height);
                switch (pf.LineSpacingRule)
                {
                    case LineSpacingRule.AtLeast: current.Height = Math.Max(natural, pf.LineSpacing); break;
                    case LineSpacingRule.Exactly: current.Height = pf.LineSpacing; break;
                    default: current.Height = natural * (pf.LineSpacing > 0f ? pf.LineSpacing / 12f : 1f); break;
                }
                current.Ascent = current.Pieces.Count == 0 ? natural * 0.8f : current.Pieces.Max(x => x.Ascent);
                lines.Add(current);
                current = new Line { Alignment = pf.HorizontalAlignment };
            }

            void Add(Piece piece)
            {
                if (current.Width + piece.Width > width && current.Pieces.Count > 0 && !piece.IsSpace)
                {
                    Finish(false);
                }
                if (piece.IsSpace && current.Pieces.Count == 0 && lines.Count > 0)
                {
                    return;
                }
                piece.X = current.Width;
                current.Pieces.Add(piece);
                current.Width += piece.Width;
            }

            foreach (Entity item in p.ChildEntities)
            {
                switch (item)
                {
                    case WTextRange tr:
                        AddText(tr.Text, tr.CharacterFormat, Add, () => Finish(true));
                        break;
                    case WCheckBox cb:
                        AddText(cb.Checked ? "[x]" : "[ ]", null, Add, () => Finish(true), defaultFont);
                        break;
                    case WDropDownFormField dd:
                        AddText(dd.DropDownValue, null, Add, () => Finish(true), defaultFont);
                        break;
                    case WTextFormField tf:
                        AddText(tf.Text, null, Add, () => Finish(true), defaultFont);
                        break;
                    case TableOfContent toc:
                        foreach (KeyValuePair<int, string> entry in toc.Entries)
                        {
                            AddText(new string(' ', 4 * (entry.Key - 1)) + entry.Value, null, Add, () => Finish(true), defaultFont);
                            Finish(true);
                        }
                        break;
                    case WField f:
                        AddText(f.FieldType == FieldType.FieldPage ? PageFieldMark : f.Text, null, Add, () => Finish(true), defaultFont);
                        break;
                    case WPicture pic:
                        Add(new Piece { Picture = pic, Width = Math.Min(pic.Width, width), Height = pic.Width > width && pic.Width > 0f ? pic.Height * width / pic.Width : pic.Height, Ascent = pic.Width > width && pic.Width > 0f ? pic.Height * width / pic.Width : pic.Height });
                        break;
                    case Break br when br.BreakType == BreakType.LineBreak:
                        Finish(true);
                        break;
                    case Break br:
                        Finish(false);
                        current.PageBreakBefore = true;
                        break;
                }
            }
            Finish(lines.Count == 0 || current.Pieces.Count > 0);
            foreach (Line l in lines)
            {
                l.Indent = indent;
            }
            if (lines.Count > 0)
            {
                lines[0].Height += pf.BeforeSpacing;
                lines[0].Ascent += pf.BeforeSpacing;
                lines[lines.Count - 1].Height += pf.AfterSpacing;
            }
            if (current.PageBreakBefore && current.Pieces.Count == 0 && lines.Count > 0)
            {
                lines.Add(new Line { PageBreakBefore = true, Height = 0f });
            }
            return lines;
        }

        private void AddText(string text, WCharacterFormat cf, Action<Piece> add, Action newLine, XFont fallback = null)
        {
            XFont font = cf != null ? Font(cf) : fallback;
            XColor color = cf != null && !cf.TextColor.IsEmpty ? ToX(cf.TextColor) : XColors.Black;
            XColor? back = cf != null && !cf.TextBackgroundColor.IsEmpty && cf.TextBackgroundColor.A > 0 ? ToX(cf.TextBackgroundColor) : (XColor?)null;
            if (cf != null && cf.AllCaps)
            {
                text = text.ToUpperInvariant();
            }
            if (cf != null && cf.Hidden)
            {
                return;
            }
            string[] lines = (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Replace('\v', '\n').Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    newLine();
                }
                // A tab always becomes four spaces in this stub, so the paragraph's tab stops and
                // leaders are ignored, unlike Syncfusion's converter, which places text at the tab
                // stops.
                foreach (string token in Tokens(lines[i].Replace("\t", "    ")))
                {
                    float w = (float)Measure(token == PageFieldMark ? "99" : token, font);
                    float h = (float)font.GetHeight();
                    add(new Piece { Text = token, Font = font, Color = color, Back = back, Width = w, Height = h, Ascent = h * 0.8f, IsSpace = token.Trim().Length == 0 });
                }
            }
        }

        private static IEnumerable<string> Tokens(string s)
        {
            int start = 0;
            for (int i = 1; i <= s.Length; i++)
            {
                if (i == s.Length || (s[i] == ' ') != (s[i - 1] == ' '))
                {
                    yield return s.Substring(start, i - start);
                    start = i;
                }
            }
        }

        private double Measure(string text, XFont font)
        {
            return text.Length == 0 ? 0d : G.MeasureString(text, font).Width;
        }

        private void DrawLine(Line line, float x, float top, float width, int pageNumber)
        {
            x += line.Indent;
            width -= line.Indent;
            float offset = 0f;
            float used = line.Pieces.Count > 0 ? line.Pieces.Where(p => !p.IsSpace || p != line.Pieces[line.Pieces.Count - 1]).Sum(p => p.Width) : 0f;
            // Only Center and Right move a line; a justified paragraph is drawn left-aligned in
            // this stub, while Syncfusion's converter stretches justified lines to the full width.
            if (line.Alignment == DocIO.DLS.HorizontalAlignment.Center)
            {
                offset = Math.Max(0f, (width - used) / 2f);
            }
            else if (line.Alignment == DocIO.DLS.HorizontalAlignment.Right)
            {
                offset = Math.Max(0f, width - used);
            }
            float baseline = top + line.Ascent;
            foreach (Piece p in line.Pieces)
            {
                float px = x + offset + p.X;
                if (p.Picture != null)
                {
                    using (var ms = new MemoryStream(p.Picture.ImageBytes))
                    using (XImage img = XImage.FromStream(ms))
                    {
                        G.DrawImage(img, px, baseline - p.Height, p.Width, p.Height);
                    }
                    continue;
                }
                string text = p.Text == PageFieldMark ? pageNumber.ToString() : p.Text;
                if (p.Back.HasValue)
                {
                    G.DrawRectangle(new XSolidBrush(p.Back.Value), px, baseline - p.Ascent, p.Width, p.Height);
                }
                if (!p.IsSpace)
                {
                    G.DrawString(text, p.Font, new XSolidBrush(p.Color), px, baseline - p.Ascent, XStringFormats.TopLeft);
                }
            }
        }

        private XFont Font(WCharacterFormat cf)
        {
            float size = cf.FontSize > 0f ? cf.FontSize : 10f;
            if (cf.SubSuperScript != SubSuperScript.None)
            {
                size *= 0.65f;
            }
            var style = XFontStyleEx.Regular;
            if (cf.Bold) style |= XFontStyleEx.Bold;
            if (cf.Italic) style |= XFontStyleEx.Italic;
            if (cf.UnderlineStyle != UnderlineStyle.None) style |= XFontStyleEx.Underline;
            if (cf.Strikeout || cf.DoubleStrike) style |= XFontStyleEx.Strikeout;
            string name = string.IsNullOrEmpty(cf.FontName) ? "Times New Roman" : cf.FontName;
            string key = name + "|" + size + "|" + style;
            if (!fonts.TryGetValue(key, out XFont font))
            {
                font = new XFont(name, size, style);
                fonts[key] = font;
            }
            return font;
        }

        private static XColor ToX(Color c)
        {
            return XColor.FromArgb(c.A, c.R, c.G, c.B);
        }

        private class Line
        {
            public readonly List<Piece> Pieces = new List<Piece>();
            public float Width;
            public float Height;
            public float Ascent;
            public bool PageBreakBefore;
            public float Indent;
            public DocIO.DLS.HorizontalAlignment Alignment;
        }

        private class Piece
        {
            public string Text;
            public XFont Font;
            public XColor Color;
            public XColor? Back;
            public WPicture Picture;
            public float X;
            public float Width;
            public float Height;
            public float Ascent;
            public bool IsSpace;
        }

        private class CellBox
        {
            public WTableCell Cell;
            public float Left;
            public float Width;
            public float ContentHeight;
            public List<Line> Lines;
        }
    }
}
