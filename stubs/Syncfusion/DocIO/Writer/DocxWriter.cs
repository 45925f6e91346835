// Helper of the DocIO stand-in (not a Syncfusion type): writes the in-memory document tree as a
// .docx (or .dotx) package through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Syncfusion.DocIO.DLS;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO.Writer
{
    /// <summary>
    /// Builds the package in a memory stream and copies it out only after the package is closed.
    /// Sections are written in order, and currentPart tells whether the main part, a header or a
    /// footer is being filled, so pictures and hyperlinks get relationships there; bookmark ids and
    /// drawing ids count across the whole document.
    /// </summary>
    internal class DocxWriter
    {
        private readonly WordDocument doc;
        private OpenXmlPart currentPart;
        private MainDocumentPart mainPart;
        private readonly Dictionary<string, int> bookmarkIds = new Dictionary<string, int>();
        private uint drawingId = 1;

        private DocxWriter(WordDocument doc)
        {
            this.doc = doc;
        }

        internal static void Write(WordDocument doc, Stream stream, bool template)
        {
            using (var ms = new MemoryStream())
            {
                using (WordprocessingDocument package = WordprocessingDocument.Create(ms, template ? WordprocessingDocumentType.Template : WordprocessingDocumentType.Document))
                {
                    new DocxWriter(doc).WritePackage(package);
                }
                ms.Position = 0;
                ms.CopyTo(stream);
            }
        }

        private void WritePackage(WordprocessingDocument package)
        {
            mainPart = package.AddMainDocumentPart();
            currentPart = mainPart;
            WriteStyles(mainPart.AddNewPart<StyleDefinitionsPart>());
            var body = new W.Body();
            var sections = doc.Sections.ToList();
            for (int i = 0; i < sections.Count; i++)
            {
                WSection section = sections[i];
                currentPart = mainPart;
                List<OpenXmlElement> items = WriteBody(section.Body);
                W.SectionProperties sectPr = WriteSectionProperties(section);
                // Each section but the last keeps its properties in a closing paragraph of its
                // own; the last section's properties end the body, which is how DocxReader reads
                // them back.
                if (i < sections.Count - 1)
                {
                    var carrier = new W.Paragraph(new W.ParagraphProperties(sectPr));
                    items.Add(carrier);
                }
                else
                {
                    items.Add(sectPr);
                }
                body.Append(items);
            }
            mainPart.Document = new W.Document(body);
            // Protection is enforced with the edit restriction alone and no password, whereas
            // DocIO's Protect also takes a password.
            if (doc.ProtectionType != ProtectionType.NoProtection)
            {
                var settings = mainPart.AddNewPart<DocumentSettingsPart>();
                settings.Settings = new W.Settings(new W.DocumentProtection
                {
                    Edit = ProtectionValue(doc.ProtectionType),
                    Enforcement = true
                });
            }
            if (doc.CustomDocumentProperties.Count > 0)
            {
                WriteCustomProperties(package.AddCustomFilePropertiesPart());
            }
        }

        private static W.DocumentProtectionValues ProtectionValue(ProtectionType type)
        {
            switch (type)
            {
                case ProtectionType.AllowOnlyComments: return W.DocumentProtectionValues.Comments;
                case ProtectionType.AllowOnlyFormFields: return W.DocumentProtectionValues.Forms;
                case ProtectionType.AllowOnlyRevisions: return W.DocumentProtectionValues.TrackedChanges;
                default: return W.DocumentProtectionValues.None;
            }
        }

        private void WriteCustomProperties(CustomFilePropertiesPart part)
        {
            var props = new DocumentFormat.OpenXml.CustomProperties.Properties();
            for (int i = 0; i < doc.CustomDocumentProperties.Count; i++)
            {
                DocumentProperty p = doc.CustomDocumentProperties[i];
                // Every custom property is written as a string, with ids from 2 upward; DocIO
                // keeps numbers, booleans and dates with their own types.
                var prop = new DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty
                {
                    FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}",
                    PropertyId = i + 2,
                    Name = p.Name
                };
                prop.Append(new DocumentFormat.OpenXml.VariantTypes.VTLPWSTR(p.Text));
                props.Append(prop);
            }
            part.Properties = props;
        }

        private void WriteStyles(StyleDefinitionsPart part)
        {
            var styles = new W.Styles();
            foreach (IStyle s in doc.Styles)
            {
                // Every style becomes a paragraph style based on Normal with no formatting of its
                // own; DocIO also writes character and table styles, each with its own formatting.
                var style = new W.Style { Type = W.StyleValues.Paragraph, StyleId = StyleId(s.Name) };
                style.Append(new W.StyleName { Val = s.Name });
                if (s.Name != "Normal")
                {
                    style.Append(new W.BasedOn { Val = "Normal" });
                }
                // 'Heading 2' gives outline level 1, bold, and Math.Max(22, 36 - 4) = 32
                // half-points, that is 16 pt; from Heading 5 on, the size stays at 22.
                if (s.Name.StartsWith("Heading ") && int.TryParse(s.Name.Substring(8), out int level))
                {
                    style.Append(new W.StyleParagraphProperties(new W.OutlineLevel { Val = level - 1 }));
                    style.Append(new W.StyleRunProperties(new W.Bold(), new W.FontSize { Val = Math.Max(22, 36 - 4 * (level - 1)).ToString() }));
                }
                styles.Append(style);
            }
            part.Styles = styles;
        }

        internal static string StyleId(string name)
        {
            // Keeps letters and digits only, so 'Heading 1' becomes 'Heading1', which DocxReader
            // maps back; null gives 'Normal'.
            return new string((name ?? "Normal").Where(char.IsLetterOrDigit).ToArray());
        }

        private W.SectionProperties WriteSectionProperties(WSection section)
        {
            WPageSetup ps = section.PageSetup;
            var sectPr = new W.SectionProperties();
            // Only the default header and footer are written, not the first-page or even-page ones
            // DocIO supports; currentPart points at each new part while its content is written.
            if (section.HeadersFooters.Header.ChildEntities.Count > 0)
            {
                var hp = mainPart.AddNewPart<HeaderPart>();
                currentPart = hp;
                hp.Header = new W.Header(WriteBody(section.HeadersFooters.Header));
                sectPr.Append(new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = mainPart.GetIdOfPart(hp) });
            }
            if (section.HeadersFooters.Footer.ChildEntities.Count > 0)
            {
                var fp = mainPart.AddNewPart<FooterPart>();
                currentPart = fp;
                fp.Footer = new W.Footer(WriteBody(section.HeadersFooters.Footer));
                sectPr.Append(new W.FooterReference { Type = W.HeaderFooterValues.Default, Id = mainPart.GetIdOfPart(fp) });
            }
            currentPart = mainPart;
            sectPr.Append(new W.SectionType { Val = BreakValue(section.BreakCode) });
            sectPr.Append(new W.PageSize
            {
                Width = (UInt32Value)(uint)Math.Round(ps.PageSize.Width * 20),
                Height = (UInt32Value)(uint)Math.Round(ps.PageSize.Height * 20),
                Orient = ps.Orientation == PageOrientation.Landscape ? W.PageOrientationValues.Landscape : W.PageOrientationValues.Portrait
            });
            sectPr.Append(new W.PageMargin
            {
                Left = (UInt32Value)(uint)Math.Round(ps.Margins.Left * 20),
                Right = (UInt32Value)(uint)Math.Round(ps.Margins.Right * 20),
                Top = (int)Math.Round(ps.Margins.Top * 20),
                Bottom = (int)Math.Round(ps.Margins.Bottom * 20)
            });
            return sectPr;
        }

        private static W.SectionMarkValues BreakValue(SectionBreakCode code)
        {
            switch (code)
            {
                case SectionBreakCode.NoBreak: return W.SectionMarkValues.Continuous;
                case SectionBreakCode.NewColumn: return W.SectionMarkValues.NextColumn;
                case SectionBreakCode.EvenPage: return W.SectionMarkValues.EvenPage;
                case SectionBreakCode.Oddpage: return W.SectionMarkValues.OddPage;
                default: return W.SectionMarkValues.NextPage;
            }
        }

        private List<OpenXmlElement> WriteBody(WTextBody body)
        {
            var result = new List<OpenXmlElement>();
            foreach (Entity e in body.ChildEntities)
            {
                if (e is WParagraph p)
                {
                    result.Add(WriteParagraph(p));
                }
                else if (e is WTable t)
                {
                    result.Add(WriteTable(t));
                    // Word needs a paragraph between two tables and at the end of a cell.
                    result.Add(new W.Paragraph());
                }
            }
            return result;
        }

        private W.Paragraph WriteParagraph(WParagraph p)
        {
            var para = new W.Paragraph();
            var pPr = new W.ParagraphProperties();
            if (!string.IsNullOrEmpty(p.StyleName) && p.StyleName != "Normal")
            {
                pPr.Append(new W.ParagraphStyleId { Val = StyleId(p.StyleName) });
            }
            WParagraphFormat f = p.ParagraphFormat;
            var spacing = new W.SpacingBetweenLines
            {
                Before = ((int)Math.Round(f.BeforeSpacing * 20)).ToString(),
                After = ((int)Math.Round(f.AfterSpacing * 20)).ToString()
            };
            switch (f.LineSpacingRule)
            {
                case LineSpacingRule.AtLeast:
                    spacing.Line = ((int)Math.Round(f.LineSpacing * 20)).ToString();
                    spacing.LineRule = W.LineSpacingRuleValues.AtLeast;
                    break;
                case LineSpacingRule.Exactly:
                    spacing.Line = ((int)Math.Round(f.LineSpacing * 20)).ToString();
                    spacing.LineRule = W.LineSpacingRuleValues.Exact;
                    break;
                default:
                    // For Multiple, 12 means single spacing here, while Word's auto rule uses 240,
                    // so 18 becomes 360, one and a half lines.
                    spacing.Line = ((int)Math.Round(f.LineSpacing / 12f * 240)).ToString();
                    spacing.LineRule = W.LineSpacingRuleValues.Auto;
                    break;
            }
            pPr.Append(spacing);
            if (f.LeftIndent != 0 || f.RightIndent != 0)
            {
                pPr.Append(new W.Indentation { Left = ((int)Math.Round(f.LeftIndent * 20)).ToString(), Right = ((int)Math.Round(f.RightIndent * 20)).ToString() });
            }
            pPr.Append(new W.Justification { Val = Justify(f.HorizontalAlignment) });
            para.Append(pPr);
            foreach (Entity item in p.ChildEntities)
            {
                foreach (OpenXmlElement x in WriteItem(item))
                {
                    para.Append(x);
                }
            }
            if (f.PageBreakAfter)
            {
                para.Append(new W.Run(new W.Break { Type = W.BreakValues.Page }));
            }
            return para;
        }

        private static W.JustificationValues Justify(DLS.HorizontalAlignment a)
        {
            switch (a)
            {
                case DLS.HorizontalAlignment.Center: return W.JustificationValues.Center;
                case DLS.HorizontalAlignment.Right: return W.JustificationValues.Right;
                case DLS.HorizontalAlignment.Justify: return W.JustificationValues.Both;
                default: return W.JustificationValues.Left;
            }
        }

        private IEnumerable<OpenXmlElement> WriteItem(Entity item)
        {
            switch (item)
            {
                case WTextRange tr:
                    yield return TextRun(tr.Text, tr.CharacterFormat);
                    break;
                case Break br:
                    yield return new W.Run(br.BreakType == BreakType.LineBreak
                        ? new W.Break()
                        : new W.Break { Type = br.BreakType == BreakType.PageBreak ? W.BreakValues.Page : W.BreakValues.Column });
                    break;
                case WPicture pic:
                    yield return new W.Run(Picture(pic));
                    break;
                case BookmarkStart bs:
                    yield return new W.BookmarkStart { Name = bs.Name, Id = BookmarkId(bs.Name).ToString() };
                    break;
                case BookmarkEnd be:
                    yield return new W.BookmarkEnd { Id = BookmarkId(be.Name).ToString() };
                    break;
                // Form fields are written as plain text, so Word sees no form field; DocIO writes
                // them as real form fields.
                case WCheckBox cb:
                    yield return TextRun(cb.Checked ? "\u2612" : "\u2610", null);
                    break;
                case WDropDownFormField dd:
                    yield return TextRun(dd.DropDownValue, null);
                    break;
                case WTextFormField tf:
                    yield return TextRun(tf.Text, null);
                    break;
                case TableOfContent toc:
                    var field = new W.SimpleField { Instruction = " TOC \\o \"" + toc.LowerHeadingLevel + "-" + toc.UpperHeadingLevel + "\" \\h \\z \\u " };
                    foreach (KeyValuePair<int, string> entry in toc.Entries)
                    {
                        field.Append(new W.Run(new W.TabChar { }, new W.Text(new string(' ', 2 * (entry.Key - 1)) + entry.Value) { Space = SpaceProcessingModeValues.Preserve }, new W.Break()));
                    }
                    yield return field;
                    break;
                case WField f when f.FieldType == FieldType.FieldHyperlink && !string.IsNullOrEmpty(f.Link):
                    HyperlinkRelationship rel = currentPart.AddHyperlinkRelationship(new Uri(f.Link, UriKind.RelativeOrAbsolute), true);
                    yield return new W.Hyperlink(TextRun(f.Text, null)) { Id = rel.Id };
                    break;
                case WField f:
                    yield return new W.SimpleField(TextRun(f.Text, null)) { Instruction = " " + f.FieldCode + " " };
                    break;
            }
        }

        /// <summary>
        /// Ids are given per name in order of first use, starting at 0, so an end written after its
        /// start gets the same id.
        /// </summary>
        private int BookmarkId(string name)
        {
            if (!bookmarkIds.TryGetValue(name, out int id))
            {
                id = bookmarkIds.Count;
                bookmarkIds[name] = id;
            }
            return id;
        }

        private static W.Run TextRun(string text, WCharacterFormat cf)
        {
            var run = new W.Run();
            if (cf != null)
            {
                run.Append(RunProperties(cf));
            }
            // 'a\tb\nc' gives text a, tab, text b, break, text c; \r\n, \r and \v also become
            // breaks, and empty pieces add no text element.
            string[] lines = (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Replace('\v', '\n').Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    run.Append(new W.Break());
                }
                string[] tabs = lines[i].Split('\t');
                for (int j = 0; j < tabs.Length; j++)
                {
                    if (j > 0)
                    {
                        run.Append(new W.TabChar());
                    }
                    if (tabs[j].Length > 0)
                    {
                        run.Append(new W.Text(tabs[j]) { Space = SpaceProcessingModeValues.Preserve });
                    }
                }
            }
            return run;
        }

        private static W.RunProperties RunProperties(WCharacterFormat cf)
        {
            var rPr = new W.RunProperties();
            rPr.Append(new W.RunFonts { Ascii = cf.FontName, HighAnsi = cf.FontName, ComplexScript = cf.FontNameBidi });
            if (cf.Bold) rPr.Append(new W.Bold());
            if (cf.BoldBidi) rPr.Append(new W.BoldComplexScript());
            if (cf.Italic) rPr.Append(new W.Italic());
            if (cf.ItalicBidi) rPr.Append(new W.ItalicComplexScript());
            if (cf.AllCaps) rPr.Append(new W.Caps());
            if (cf.SmallCaps) rPr.Append(new W.SmallCaps());
            if (cf.Strikeout) rPr.Append(new W.Strike());
            if (cf.DoubleStrike) rPr.Append(new W.DoubleStrike());
            if (cf.OutLine) rPr.Append(new W.Outline());
            if (cf.Shadow) rPr.Append(new W.Shadow());
            if (cf.Emboss) rPr.Append(new W.Emboss());
            if (cf.Engrave) rPr.Append(new W.Imprint());
            if (cf.Hidden) rPr.Append(new W.Vanish());
            if (!cf.TextColor.IsEmpty) rPr.Append(new W.Color { Val = Hex(cf.TextColor) });
            if (cf.CharacterSpacing != 0) rPr.Append(new W.Spacing { Val = (int)Math.Round(cf.CharacterSpacing * 20) });
            if (cf.Position != 0) rPr.Append(new W.Position { Val = ((int)Math.Round(cf.Position * 2)).ToString() });
            rPr.Append(new W.FontSize { Val = ((int)Math.Round(cf.FontSize * 2)).ToString() });
            rPr.Append(new W.FontSizeComplexScript { Val = ((int)Math.Round(cf.FontSizeBidi * 2)).ToString() });
            if (cf.UnderlineStyle != UnderlineStyle.None)
            {
                rPr.Append(new W.Underline { Val = Underline(cf.UnderlineStyle) });
            }
            if (!cf.TextBackgroundColor.IsEmpty && cf.TextBackgroundColor.A > 0)
            {
                rPr.Append(new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = Hex(cf.TextBackgroundColor) });
            }
            if (cf.SubSuperScript != SubSuperScript.None)
            {
                rPr.Append(new W.VerticalTextAlignment { Val = cf.SubSuperScript == SubSuperScript.SubScript ? W.VerticalPositionValues.Subscript : W.VerticalPositionValues.Superscript });
            }
            if (cf.Bidi) rPr.Append(new W.RightToLeftText());
            return rPr;
        }

        private static W.UnderlineValues Underline(UnderlineStyle u)
        {
            switch (u)
            {
                case UnderlineStyle.Double: return W.UnderlineValues.Double;
                case UnderlineStyle.Dotted: return W.UnderlineValues.Dotted;
                case UnderlineStyle.Dash: return W.UnderlineValues.Dash;
                case UnderlineStyle.Thick: return W.UnderlineValues.Thick;
                case UnderlineStyle.Words: return W.UnderlineValues.Words;
                case UnderlineStyle.Wavy: return W.UnderlineValues.Wave;
                case UnderlineStyle.DotDash: return W.UnderlineValues.DotDash;
                case UnderlineStyle.DotDotDash: return W.UnderlineValues.DotDotDash;
                case UnderlineStyle.DottedHeavy: return W.UnderlineValues.DottedHeavy;
                case UnderlineStyle.DashHeavy: return W.UnderlineValues.DashedHeavy;
                case UnderlineStyle.DotDashHeavy: return W.UnderlineValues.DashDotHeavy;
                case UnderlineStyle.DotDotDashHeavy: return W.UnderlineValues.DashDotDotHeavy;
                case UnderlineStyle.WavyHeavy: return W.UnderlineValues.WavyHeavy;
                case UnderlineStyle.DashLong: return W.UnderlineValues.DashLong;
                case UnderlineStyle.WavyDouble: return W.UnderlineValues.WavyDouble;
                case UnderlineStyle.DashLongHeavy: return W.UnderlineValues.DashLongHeavy;
                default: return W.UnderlineValues.Single;
            }
        }

        internal static string Hex(Color c)
        {
            return c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        private W.Drawing Picture(WPicture pic)
        {
            // Bytes opening with FF D8 become a JPEG part and all others a PNG part, whatever
            // their format; DocIO keeps each image's own format.
            bool jpeg = pic.ImageBytes.Length > 2 && pic.ImageBytes[0] == 0xFF && pic.ImageBytes[1] == 0xD8;
            ImagePart imagePart;
            switch (currentPart)
            {
                case HeaderPart hp: imagePart = hp.AddImagePart(jpeg ? ImagePartType.Jpeg : ImagePartType.Png); break;
                case FooterPart fp: imagePart = fp.AddImagePart(jpeg ? ImagePartType.Jpeg : ImagePartType.Png); break;
                default: imagePart = mainPart.AddImagePart(jpeg ? ImagePartType.Jpeg : ImagePartType.Png); break;
            }
            using (var ms = new MemoryStream(pic.ImageBytes))
            {
                imagePart.FeedData(ms);
            }
            string relId = currentPart.GetIdOfPart(imagePart);
            // At 12700 EMU per point, a 72 pt wide picture is 914400 EMU, one inch.
            long cx = (long)Math.Round(pic.Width * 12700);
            long cy = (long)Math.Round(pic.Height * 12700);
            uint id = drawingId++;
            return new W.Drawing(
                new DW.Inline(
                    new DW.Extent { Cx = cx, Cy = cy },
                    new DW.DocProperties { Id = id, Name = "Picture " + id },
                    new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                    new A.Graphic(new A.GraphicData(
                        new PIC.Picture(
                            new PIC.NonVisualPictureProperties(
                                new PIC.NonVisualDrawingProperties { Id = id, Name = "image" + id + (jpeg ? ".jpg" : ".png") },
                                new PIC.NonVisualPictureDrawingProperties()),
                            new PIC.BlipFill(new A.Blip { Embed = relId }, new A.Stretch(new A.FillRectangle())),
                            new PIC.ShapeProperties(
                                new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }),
                                new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                    { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
                {
                    DistanceFromTop = 0U,
                    DistanceFromBottom = 0U,
                    DistanceFromLeft = 0U,
                    DistanceFromRight = 0U
                });
        }

        private W.Table WriteTable(WTable t)
        {
            var table = new W.Table();
            var tblPr = new W.TableProperties();
            if (t.TableFormat.CellSpacing > 0)
            {
                tblPr.Append(new W.TableCellSpacing { Width = ((int)Math.Round(t.TableFormat.CellSpacing * 20)).ToString(), Type = W.TableWidthUnitValues.Dxa });
            }
            // The inside borders repeat the bottom and right borders; DocIO's Borders has separate
            // Horizontal and Vertical ones.
            tblPr.Append(new W.TableBorders(
                BorderElement<W.TopBorder>(t.TableFormat.Borders.Top),
                BorderElement<W.LeftBorder>(t.TableFormat.Borders.Left),
                BorderElement<W.BottomBorder>(t.TableFormat.Borders.Bottom),
                BorderElement<W.RightBorder>(t.TableFormat.Borders.Right),
                BorderElement<W.InsideHorizontalBorder>(t.TableFormat.Borders.Bottom),
                BorderElement<W.InsideVerticalBorder>(t.TableFormat.Borders.Right)));
            tblPr.Append(new W.TableLayout { Type = t.TableFormat.IsAutoResized ? W.TableLayoutValues.Autofit : W.TableLayoutValues.Fixed });
            table.Append(tblPr);
            var grid = new W.TableGrid();
            WTableRow first = t.Rows.FirstItem;
            if (first != null)
            {
                foreach (WTableCell c in first.Cells)
                {
                    grid.Append(new W.GridColumn { Width = ((int)Math.Round(c.Width * 20)).ToString() });
                }
            }
            table.Append(grid);
            foreach (WTableRow r in t.Rows)
            {
                var row = new W.TableRow();
                var trPr = new W.TableRowProperties();
                if (r.IsHeader)
                {
                    trPr.Append(new W.TableHeader());
                }
                if (r.Height > 0)
                {
                    trPr.Append(new W.TableRowHeight
                    {
                        Val = (UInt32Value)(uint)Math.Round(r.Height * 20),
                        HeightType = r.HeightType == TableRowHeightType.Exactly ? W.HeightRuleValues.Exact : W.HeightRuleValues.AtLeast
                    });
                }
                if (trPr.HasChildren)
                {
                    row.Append(trPr);
                }
                foreach (WTableCell c in r.Cells)
                {
                    var cell = new W.TableCell();
                    var tcPr = new W.TableCellProperties(new W.TableCellWidth { Width = ((int)Math.Round(c.Width * 20)).ToString(), Type = W.TableWidthUnitValues.Dxa });
                    // No vertical merge is written, though DocIO's cell format has one.
                    if (c.CellFormat.HorizontalMerge != CellMerge.None)
                    {
                        tcPr.Append(new W.HorizontalMerge { Val = c.CellFormat.HorizontalMerge == CellMerge.Start ? W.MergedCellValues.Restart : W.MergedCellValues.Continue });
                    }
                    Borders b = c.CellFormat.Borders;
                    tcPr.Append(new W.TableCellBorders(
                        BorderElement<W.TopBorder>(b.Top),
                        BorderElement<W.LeftBorder>(b.Left),
                        BorderElement<W.BottomBorder>(b.Bottom),
                        BorderElement<W.RightBorder>(b.Right)));
                    if (!c.CellFormat.BackColor.IsEmpty && c.CellFormat.BackColor.A > 0)
                    {
                        tcPr.Append(new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = Hex(c.CellFormat.BackColor) });
                    }
                    if (!c.CellFormat.TextWrap)
                    {
                        tcPr.Append(new W.NoWrap());
                    }
                    Paddings pad = c.CellFormat.Paddings;
                    tcPr.Append(new W.TableCellMargin(
                        new W.TopMargin { Width = ((int)(pad.Top * 20)).ToString(), Type = W.TableWidthUnitValues.Dxa },
                        new W.LeftMargin { Width = ((int)(pad.Left * 20)).ToString(), Type = W.TableWidthUnitValues.Dxa },
                        new W.BottomMargin { Width = ((int)(pad.Bottom * 20)).ToString(), Type = W.TableWidthUnitValues.Dxa },
                        new W.RightMargin { Width = ((int)(pad.Right * 20)).ToString(), Type = W.TableWidthUnitValues.Dxa }));
                    if (c.CellFormat.TextDirection != TextDirection.Horizontal)
                    {
                        tcPr.Append(new W.TextDirection { Val = c.CellFormat.TextDirection == TextDirection.VerticalBottomToTop ? W.TextDirectionValues.BottomToTopLeftToRight : W.TextDirectionValues.TopToBottomRightToLeft });
                    }
                    tcPr.Append(new W.TableCellVerticalAlignment
                    {
                        Val = c.CellFormat.VerticalAlignment == DLS.VerticalAlignment.Middle ? W.TableVerticalAlignmentValues.Center
                            : c.CellFormat.VerticalAlignment == DLS.VerticalAlignment.Bottom ? W.TableVerticalAlignmentValues.Bottom
                            : W.TableVerticalAlignmentValues.Top
                    });
                    cell.Append(tcPr);
                    List<OpenXmlElement> content = WriteBody(c);
                    // A cell must end with a paragraph, so one is added when none ends the
                    // content.
                    if (content.Count == 0 || !(content[content.Count - 1] is W.Paragraph))
                    {
                        content.Add(new W.Paragraph());
                    }
                    cell.Append(content);
                    row.Append(cell);
                }
                table.Append(row);
            }
            return table;
        }

        private static T BorderElement<T>(Border b) where T : W.BorderType, new()
        {
            var e = new T();
            if (b.BorderType == BorderStyle.None || b.BorderType == BorderStyle.Cleared || b.LineWidth <= 0 && b.BorderType == BorderStyle.None)
            {
                e.Val = W.BorderValues.None;
                return e;
            }
            e.Val = BorderValue(b.BorderType);
            // Size is in eighths of a point with a floor of 2: a 1.5 pt line gives 12, and a width
            // of 0 counts as 0.5 pt, giving 4.
            e.Size = (UInt32Value)(uint)Math.Max(2, Math.Round((b.LineWidth > 0 ? b.LineWidth : 0.5f) * 8));
            e.Color = Hex(b.Color.IsEmpty ? Color.Black : b.Color);
            e.Shadow = b.Shadow;
            return e;
        }

        private static W.BorderValues BorderValue(BorderStyle s)
        {
            switch (s)
            {
                case BorderStyle.Thick: return W.BorderValues.Thick;
                case BorderStyle.Double: return W.BorderValues.Double;
                case BorderStyle.Dot: return W.BorderValues.Dotted;
                case BorderStyle.DashLargeGap: return W.BorderValues.Dashed;
                case BorderStyle.DashSmallGap: return W.BorderValues.DashSmallGap;
                case BorderStyle.DotDash: return W.BorderValues.DotDash;
                case BorderStyle.DotDotDash: return W.BorderValues.DotDotDash;
                case BorderStyle.Triple: return W.BorderValues.Triple;
                case BorderStyle.Wave: return W.BorderValues.Wave;
                case BorderStyle.DoubleWave: return W.BorderValues.DoubleWave;
                case BorderStyle.Emboss3D: return W.BorderValues.ThreeDEmboss;
                case BorderStyle.Engrave3D: return W.BorderValues.ThreeDEngrave;
                case BorderStyle.Outset: return W.BorderValues.Outset;
                case BorderStyle.Inset: return W.BorderValues.Inset;
                default: return W.BorderValues.Single;
            }
        }
    }
}
