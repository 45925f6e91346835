// Helper of the DocIO stand-in (not a Syncfusion type): reads a .docx/.dotx package through
// DocumentFormat.OpenXml into the in-memory document tree (sections, paragraphs, runs, breaks,
// bookmarks, tables, page setup, custom properties).
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Syncfusion.DocIO.DLS;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO.Writer
{
    /// <summary>
    /// Copies the stream into memory, opens it read-only, and fills a new section until a paragraph
    /// carries section properties, which close that section and start the next. Headers, footers,
    /// pictures, lists and table formatting are not read, though DocIO loads them; text inside
    /// hyperlinks and fields becomes plain runs.
    /// </summary>
    internal class DocxReader
    {
        private readonly WordDocument doc;
        private WSection section;

        private DocxReader(WordDocument doc)
        {
            this.doc = doc;
        }

        internal static void Read(WordDocument doc, Stream stream, FormatType formatType)
        {
            if (formatType == FormatType.Doc || formatType == FormatType.Dot || formatType == FormatType.Rtf || formatType == FormatType.WordML)
            {
                throw new NotSupportedException("The DocIO stand-in reads .docx and .dotx files only, not " + formatType + ".");
            }
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            ms.Position = 0;
            using (WordprocessingDocument package = WordprocessingDocument.Open(ms, false))
            {
                new DocxReader(doc).ReadPackage(package);
            }
        }

        private void ReadPackage(WordprocessingDocument package)
        {
            W.Body body = package.MainDocumentPart?.Document?.Body;
            section = (WSection)doc.AddSection();
            if (body != null)
            {
                foreach (OpenXmlElement e in body.ChildElements)
                {
                    if (e is W.Paragraph p)
                    {
                        section.Body.ChildEntities.Add(ReadParagraph(p));
                        W.SectionProperties inner = p.ParagraphProperties?.SectionProperties;
                        if (inner != null)
                        {
                            ApplySectionProperties(inner);
                            section = (WSection)doc.AddSection();
                        }
                    }
                    else if (e is W.Table t)
                    {
                        section.Body.ChildEntities.Add(ReadTable(t));
                    }
                    else if (e is W.SectionProperties sp)
                    {
                        ApplySectionProperties(sp);
                    }
                }
            }
            var stylesPart = package.MainDocumentPart?.StyleDefinitionsPart;
            if (stylesPart?.Styles != null)
            {
                foreach (W.Style s in stylesPart.Styles.Elements<W.Style>())
                {
                    // Only the name, or the id when there is none, reaches Styles.Ensure; the
                    // style's formatting is not read, unlike in DocIO.
                    doc.Styles.Ensure(s.StyleName?.Val?.Value ?? s.StyleId?.Value);
                }
            }
            var custom = package.CustomFilePropertiesPart?.Properties;
            if (custom != null)
            {
                foreach (var p in custom.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>())
                {
                    doc.CustomDocumentProperties.Add(p.Name?.Value, p.InnerText);
                }
            }
        }

        private void ApplySectionProperties(W.SectionProperties sp)
        {
            WPageSetup ps = section.PageSetup;
            W.PageSize size = sp.GetFirstChild<W.PageSize>();
            if (size?.Width != null && size.Height != null)
            {
                ps.PageSize = new SizeF(size.Width.Value / 20f, size.Height.Value / 20f);
            }
            W.PageMargin m = sp.GetFirstChild<W.PageMargin>();
            if (m != null)
            {
                ps.Margins = new MarginsF((m.Left?.Value ?? 1440) / 20f, (m.Top?.Value ?? 1440) / 20f, (m.Right?.Value ?? 1440) / 20f, (m.Bottom?.Value ?? 1440) / 20f);
            }
            W.SectionType type = sp.GetFirstChild<W.SectionType>();
            if (type?.Val != null && type.Val.Value == W.SectionMarkValues.Continuous)
            {
                section.BreakCode = SectionBreakCode.NoBreak;
            }
        }

        private WParagraph ReadParagraph(W.Paragraph p)
        {
            var para = new WParagraph(doc);
            W.ParagraphProperties pPr = p.ParagraphProperties;
            string styleId = pPr?.ParagraphStyleId?.Val?.Value;
            if (!string.IsNullOrEmpty(styleId))
            {
                para.ApplyStyle(StyleName(styleId));
            }
            W.JustificationValues? jc = pPr?.Justification?.Val?.Value;
            if (jc.HasValue)
            {
                // Only center, right, end and both are mapped; left, distribute and other values
                // keep the default, though DocIO has a Distribute alignment.
                if (jc.Value == W.JustificationValues.Center) para.ParagraphFormat.HorizontalAlignment = DLS.HorizontalAlignment.Center;
                else if (jc.Value == W.JustificationValues.Right || jc.Value == W.JustificationValues.End) para.ParagraphFormat.HorizontalAlignment = DLS.HorizontalAlignment.Right;
                else if (jc.Value == W.JustificationValues.Both) para.ParagraphFormat.HorizontalAlignment = DLS.HorizontalAlignment.Justify;
            }
            foreach (OpenXmlElement e in p.Descendants())
            {
                switch (e)
                {
                    case W.BookmarkStart bs when bs.Name?.Value != "_GoBack":
                        para.ChildEntities.Add(new BookmarkStart(doc, bs.Name?.Value));
                        break;
                    case W.BookmarkEnd be:
                        string name = p.Ancestors<W.Body>().FirstOrDefault()?.Descendants<W.BookmarkStart>().FirstOrDefault(x => x.Id?.Value == be.Id?.Value)?.Name?.Value
                            ?? p.Descendants<W.BookmarkStart>().FirstOrDefault(x => x.Id?.Value == be.Id?.Value)?.Name?.Value;
                        if (name != null && name != "_GoBack")
                        {
                            para.ChildEntities.Add(new BookmarkEnd(doc, name));
                        }
                        break;
                    case W.Text t when t.Parent is W.Run run:
                        var range = new WTextRange(doc) { Text = t.Text };
                        ReadRunProperties(run.RunProperties, range.CharacterFormat);
                        para.ChildEntities.Add(range);
                        break;
                    case W.TabChar tab when tab.Parent is W.Run:
                        para.ChildEntities.Add(new WTextRange(doc) { Text = "\t" });
                        break;
                    case W.Break br:
                        para.ChildEntities.Add(new Break(doc, br.Type?.Value == W.BreakValues.Page ? BreakType.PageBreak : br.Type?.Value == W.BreakValues.Column ? BreakType.ColumnBreak : BreakType.LineBreak));
                        break;
                }
            }
            return para;
        }

        private string StyleName(string styleId)
        {
            // 'Heading2' becomes 'Heading 2'; other ids, such as 'Title', pass unchanged.
            if (styleId.StartsWith("Heading", StringComparison.OrdinalIgnoreCase) && int.TryParse(styleId.Substring(7), out int level))
            {
                return "Heading " + level;
            }
            return styleId;
        }

        private static void ReadRunProperties(W.RunProperties rPr, WCharacterFormat cf)
        {
            if (rPr == null)
            {
                return;
            }
            if (rPr.RunFonts?.Ascii?.Value != null) cf.FontName = rPr.RunFonts.Ascii.Value;
            if (rPr.FontSize?.Val?.Value != null && float.TryParse(rPr.FontSize.Val.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float hp)) cf.FontSize = hp / 2f;
            cf.Bold = rPr.Bold != null && (rPr.Bold.Val == null || rPr.Bold.Val.Value);
            cf.Italic = rPr.Italic != null && (rPr.Italic.Val == null || rPr.Italic.Val.Value);
            cf.Strikeout = rPr.Strike != null && (rPr.Strike.Val == null || rPr.Strike.Val.Value);
            // Every underline kind but none becomes single; DocIO keeps kinds such as double or
            // wavy.
            if (rPr.Underline?.Val != null && rPr.Underline.Val.Value != W.UnderlineValues.None) cf.UnderlineStyle = UnderlineStyle.Single;
            string color = rPr.Color?.Val?.Value;
            if (color != null && color.Length == 6 && int.TryParse(color, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
            {
                cf.TextColor = Color.FromArgb(255, (rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
            }
        }

        private WTable ReadTable(W.Table t)
        {
            var table = new WTable(doc);
            int[] widths = t.GetFirstChild<W.TableGrid>()?.Elements<W.GridColumn>().Select(g => int.TryParse(g.Width?.Value, out int w) ? w : 0).ToArray() ?? new int[0];
            foreach (W.TableRow r in t.Elements<W.TableRow>())
            {
                var row = new WTableRow(doc);
                int col = 0;
                foreach (W.TableCell c in r.Elements<W.TableCell>())
                {
                    var cell = new WTableCell(doc);
                    string w = c.TableCellProperties?.TableCellWidth?.Width?.Value;
                    // Twips become points: a cell with no readable width of its own takes its grid
                    // column's width, so 2880 gives 144 pt, or 0 when that column is missing.
                    cell.Width = (int.TryParse(w, out int tw) ? tw : col < widths.Length ? widths[col] : 0) / 20f;
                    foreach (OpenXmlElement e in c.ChildElements)
                    {
                        if (e is W.Paragraph p)
                        {
                            cell.ChildEntities.Add(ReadParagraph(p));
                        }
                        else if (e is W.Table inner)
                        {
                            cell.ChildEntities.Add(ReadTable(inner));
                        }
                    }
                    row.Cells.Add(cell);
                    col++;
                }
                table.ChildEntities.Add(row);
            }
            return table;
        }
    }
}
