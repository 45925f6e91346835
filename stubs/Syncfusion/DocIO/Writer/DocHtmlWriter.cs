// Helper of the DocIO stand-in (not a Syncfusion type): writes a document as plain XHTML
// (paragraphs, text formatting, tables, embedded pictures).
using System;
using System.IO;
using System.Net;
using System.Text;
using Syncfusion.DocIO.DLS;

namespace Syncfusion.DocIO.Writer
{
    /// <summary>
    /// Writes only the section bodies as XHTML in UTF-8 without a byte order mark: paragraphs with
    /// their alignment, runs as styled spans, pictures as base64 data URIs, fields as their shown
    /// text or a box character, and tables without the cells that continue a horizontal merge.
    /// </summary>
    internal static class DocHtmlWriter
    {
        internal static void Write(WordDocument doc, Stream stream)
        {
            var sb = new StringBuilder();
            sb.Append("<!DOCTYPE html>\r\n<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><meta charset=\"utf-8\" /></head><body>\r\n");
            foreach (WSection s in doc.Sections)
            {
                Append(s.Body, sb);
            }
            sb.Append("</body></html>\r\n");
            byte[] bytes = new UTF8Encoding(false).GetBytes(sb.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void Append(WTextBody body, StringBuilder sb)
        {
            foreach (Entity e in body.ChildEntities)
            {
                if (e is WParagraph p)
                {
                    sb.Append("<p style=\"text-align:").Append(p.ParagraphFormat.HorizontalAlignment.ToString().ToLowerInvariant()).Append("\">");
                    foreach (Entity item in p.ChildEntities)
                    {
                        switch (item)
                        {
                            case WTextRange tr:
                                WCharacterFormat cf = tr.CharacterFormat;
                                sb.Append("<span style=\"font-family:'").Append(cf.FontName).Append("';font-size:").Append(cf.FontSize.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append("pt");
                                if (cf.Bold) sb.Append(";font-weight:bold");
                                if (cf.Italic) sb.Append(";font-style:italic");
                                if (cf.UnderlineStyle != UnderlineStyle.None) sb.Append(";text-decoration:underline");
                                if (!cf.TextColor.IsEmpty) sb.Append(";color:#").Append(DocxWriter.Hex(cf.TextColor));
                                sb.Append("\">").Append(WebUtility.HtmlEncode(tr.Text).Replace("\r\n", "<br />").Replace("\n", "<br />")).Append("</span>");
                                break;
                            case Break _:
                                sb.Append("<br />");
                                break;
                            case WPicture pic:
                                // Points become CSS pixels at 96 per 72, so a 72 pt picture is 96
                                // px wide.
                                sb.Append("<img src=\"data:image/png;base64,").Append(Convert.ToBase64String(pic.ImageBytes))
                                    .Append("\" width=\"").Append((int)Math.Round(pic.Width * 96 / 72)).Append("\" height=\"").Append((int)Math.Round(pic.Height * 96 / 72)).Append("\" />");
                                break;
                            case WField f:
                                sb.Append(WebUtility.HtmlEncode(f is WTextFormField tf ? tf.Text : f is WDropDownFormField dd ? dd.DropDownValue : f is WCheckBox cb ? (cb.Checked ? "\u2612" : "\u2610") : f.Text));
                                break;
                        }
                    }
                    sb.Append("</p>\r\n");
                }
                else if (e is WTable t)
                {
                    sb.Append("<table style=\"border-collapse:collapse\">\r\n");
                    foreach (WTableRow r in t.Rows)
                    {
                        sb.Append("<tr>");
                        foreach (WTableCell c in r.Cells)
                        {
                            if (c.CellFormat.HorizontalMerge == CellMerge.Continue)
                            {
                                continue;
                            }
                            sb.Append("<td style=\"border:1px solid #").Append(DocxWriter.Hex(c.CellFormat.Borders.Top.Color)).Append("\">");
                            Append(c, sb);
                            sb.Append("</td>");
                        }
                        sb.Append("</tr>\r\n");
                    }
                    sb.Append("</table>\r\n");
                }
            }
        }
    }
}
