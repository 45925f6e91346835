// Part of the FlexCel stand-in (not served by NuGet): writes the workbook of an XlsFile with NPOI, as .xls or .xlsx.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using FlexCel.Core;
using NPOI.HSSF.UserModel;
using NPOI.HPSF;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace FlexCel.XlsAdapter
{
    internal class NpoiWorkbookWriter
    {
        private readonly XlsFile file;
        private readonly IWorkbook wb;
        private readonly bool xls;
        private readonly Dictionary<int, ICellStyle> styles = new Dictionary<int, ICellStyle>();
        private readonly Dictionary<string, IFont> fonts = new Dictionary<string, IFont>();
        private IDataFormat dataFormat;

        private NpoiWorkbookWriter(XlsFile aFile, bool anXls)
        {
            file = aFile;
            xls = anXls;
            wb = anXls ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
        }

        public static void Write(XlsFile aFile, Stream aStream, bool anXls)
        {
            NpoiWorkbookWriter w = new NpoiWorkbookWriter(aFile, anXls);
            w.Build();
            w.wb.Write(aStream, true);
        }

        private void Build()
        {
            dataFormat = wb.CreateDataFormat();
            // Sheets and names come first, so that validations can refer to names.
            for (int s = 0; s < file.Sheets.Count; s++)
                wb.CreateSheet(file.Sheets[s].Name);

            foreach (TXlsNamedRange n in file.Names)
            {
                IName name = wb.CreateName();
                name.NameName = n.Name;
                if (n.NameSheetIndex > 0)
                    name.SheetIndex = n.NameSheetIndex - 1;
                name.RefersToFormula = n.RangeFormula.StartsWith("=") ? n.RangeFormula.Substring(1) : n.RangeFormula;
            }

            for (int s = 0; s < file.Sheets.Count; s++)
                WriteSheet(file.Sheets[s], wb.GetSheetAt(s));

            WriteCustomProperties();

            int active = file.ActiveSheet - 1;
            if (active < 0 || active >= file.Sheets.Count || file.Sheets[active].Visible != TXlsSheetVisible.Visible)
                active = Math.Max(0, file.Sheets.FindIndex(x => x.Visible == TXlsSheetVisible.Visible));
            for (int s = 0; s < file.Sheets.Count; s++)
            {
                if (file.Sheets[s].Visible == TXlsSheetVisible.Hidden)
                    wb.SetSheetHidden(s, SheetState.Hidden);
                else if (file.Sheets[s].Visible == TXlsSheetVisible.VeryHidden)
                    wb.SetSheetHidden(s, SheetState.VeryHidden);
            }
            if (file.Sheets.Count > 0)
            {
                wb.SetActiveSheet(active);
                wb.SetSelectedTab(active);
                wb.FirstVisibleTab = active;
            }
        }

        private void WriteSheet(XlsSheetData aData, ISheet aSheet)
        {
            foreach (KeyValuePair<int, XlsSheetData.ColInfo> c in aData.Cols)
            {
                if (c.Value.Width >= 0)
                    aSheet.SetColumnWidth(c.Key - 1, c.Value.Width);
                if (c.Value.Hidden)
                    aSheet.SetColumnHidden(c.Key - 1, true);
                if (c.Value.Xf > 0)
                    aSheet.SetDefaultColumnStyle(c.Key - 1, Style(c.Value.Xf));
            }

            foreach (KeyValuePair<int, SortedDictionary<int, XlsSheetData.Cell>> r in aData.Rows)
            {
                IRow row = aSheet.GetRow(r.Key - 1) ?? aSheet.CreateRow(r.Key - 1);
                foreach (KeyValuePair<int, XlsSheetData.Cell> c in r.Value)
                {
                    ICell cell = row.CreateCell(c.Key - 1);
                    object v = c.Value.Value;
                    if (v is string)
                        cell.SetCellValue(xls && ((string)v).Length > 32767 ? ((string)v).Substring(0, 32767) : (string)v);
                    else if (v is double)
                        cell.SetCellValue((double)v);
                    else if (v is bool)
                        cell.SetCellValue((bool)v);
                    int xf = file.EffectiveXf(aData, r.Key, c.Key);
                    if (xf > 0)
                        cell.CellStyle = Style(xf);
                }
            }

            foreach (KeyValuePair<int, XlsSheetData.RowInfo> r in aData.RowInfos)
            {
                if (r.Value.Height >= 0)
                {
                    IRow row = aSheet.GetRow(r.Key - 1) ?? aSheet.CreateRow(r.Key - 1);
                    row.Height = (short)r.Value.Height;
                }
            }
            WriteOutline(aData, aSheet);

            foreach (TXlsCellRange m in aData.Merges)
                aSheet.AddMergedRegion(Address(m));

            if (aData.AutoFilter != null)
                aSheet.SetAutoFilter(Address(aData.AutoFilter));

            foreach (XlsSheetData.Validation v in aData.Validations)
                WriteValidation(aSheet, v);

            foreach (XlsSheetData.Link l in aData.Links)
            {
                // Every link is written as a URL link with the mark joined after '#', whatever its
                // LinkType, and TargetFrame is not written; FlexCel writes the link type and frame
                // it is given.
                IHyperlink link = wb.GetCreationHelper().CreateHyperlink(HyperlinkType.Url);
                link.Address = string.IsNullOrEmpty(l.HyperLink.TextMark) ? l.HyperLink.Text : l.HyperLink.Text + "#" + l.HyperLink.TextMark;
                if (!string.IsNullOrEmpty(l.HyperLink.Description))
                    link.Label = l.HyperLink.Description;
                IRow row = aSheet.GetRow(l.Range.Top - 1) ?? aSheet.CreateRow(l.Range.Top - 1);
                ICell cell = row.GetCell(l.Range.Left - 1) ?? row.CreateCell(l.Range.Left - 1);
                cell.Hyperlink = link;
            }

            if (aData.Pictures.Count > 0)
            {
                IDrawing drawing = aSheet.CreateDrawingPatriarch();
                foreach (XlsSheetData.Picture p in aData.Pictures)
                    WritePicture(aData, drawing, p);
            }

            // Protection is written only when Contents is set, and on .xls only the password goes
            // out while the options are dropped; FlexCel writes the options for both formats.
            if (aData.ProtectionOptions != null && aData.ProtectionOptions.Contents)
                WriteProtection(aSheet, aData);
        }

        private void WriteOutline(XlsSheetData aData, ISheet aSheet)
        {
            aSheet.RowSumsBelow = aData.SummaryRowsBelowDetail;
            List<int> rows = new List<int>();
            foreach (KeyValuePair<int, XlsSheetData.RowInfo> r in aData.RowInfos)
            {
                if (r.Value.OutlineLevel > 0)
                    rows.Add(r.Key);
            }
            rows.Sort();
            // GroupRow raises the level of a run of rows by one; runs are grouped once per level.
            for (int level = 1; level <= 7; level++)
            {
                int start = -1, prev = -1;
                foreach (int r in rows)
                {
                    if (aData.RowInfos[r].OutlineLevel < level)
                        continue;
                    if (start < 0)
                        start = r;
                    else if (r != prev + 1)
                    {
                        aSheet.GroupRow(start - 1, prev - 1);
                        start = r;
                    }
                    prev = r;
                }
                if (start >= 0)
                    aSheet.GroupRow(start - 1, prev - 1);
            }
        }

        /// <summary>
        /// Only list validations are written: a quoted formula becomes an explicit list split at
        /// each comma, and anything else becomes a list formula; FlexCel writes every validation
        /// type the info names.
        /// </summary>
        private void WriteValidation(ISheet aSheet, XlsSheetData.Validation v)
        {
            TDataValidationInfo info = v.Info;
            IDataValidationHelper helper = aSheet.GetDataValidationHelper();
            string formula = info.FirstFormula ?? string.Empty;
            if (formula.StartsWith("="))
                formula = formula.Substring(1);
            IDataValidationConstraint constraint;
            if (formula.Length >= 2 && formula.StartsWith("\"") && formula.EndsWith("\""))
                constraint = helper.CreateExplicitListConstraint(formula.Substring(1, formula.Length - 2).Split(','));
            else
                constraint = helper.CreateFormulaListConstraint(formula);
            int lastRow = Math.Min(v.Range.Bottom, xls ? 65536 : 1048576);
            if (lastRow < v.Range.Top)
                return;
            CellRangeAddressList cells = new CellRangeAddressList(v.Range.Top - 1, lastRow - 1, v.Range.Left - 1, v.Range.Right - 1);
            IDataValidation dv = helper.CreateValidation(constraint, cells);
            dv.EmptyCellAllowed = info.IgnoreEmptyCells;
            dv.SuppressDropDownArrow = xls ? !info.InCellDropDown : info.InCellDropDown;
            dv.ShowErrorBox = info.ShowErrorBox;
            dv.ErrorStyle = info.ErrorIcon == TDataValidationIcon.Information ? ERRORSTYLE.INFO : ERRORSTYLE.STOP;
            dv.CreateErrorBox(info.ErrorBoxCaption ?? string.Empty, info.ErrorBoxText ?? string.Empty);
            dv.ShowPromptBox = info.ShowInputBox;
            dv.CreatePromptBox(info.InputBoxCaption ?? string.Empty, info.InputBoxText ?? string.Empty);
            aSheet.AddValidationData(dv);
        }

        /// <summary>
        /// The end cell and the offsets are estimated from fixed sizes: 7 pixels per 256 width
        /// units and 15 twips per pixel. A column without a width counts as 2340 units, which is 64
        /// pixels, and a row without a height counts as 300 twips, which is 20 pixels. FlexCel
        /// measures with the workbook's font instead.
        /// </summary>
        private void WritePicture(XlsSheetData aData, IDrawing aDrawing, XlsSheetData.Picture p)
        {
            TClientAnchor a = p.Anchor;
            int pictureIndex = wb.AddPicture(p.Png, PictureType.PNG);
            // Walk right and down from the top-left cell until the picture's size in pixels is used up.
            int col = a.Col1, colStartPx = a.Dx1Pix, remainingW = a.WidthPix + a.Dx1Pix;
            while (remainingW > ColPx(col))
            {
                remainingW -= ColPx(col);
                col++;
            }
            int row = a.Row1, remainingH = a.HeightPix + a.Dy1Pix;
            while (remainingH > RowPx(aData, row))
            {
                remainingH -= RowPx(aData, row);
                row++;
            }
            IClientAnchor anchor;
            if (xls)
            {
                anchor = new HSSFClientAnchor(
                    Math.Min(1023, a.Dx1Pix * 1024 / Math.Max(1, ColPx(a.Col1))), Math.Min(255, a.Dy1Pix * 256 / Math.Max(1, RowPx(aData, a.Row1))),
                    Math.Min(1023, remainingW * 1024 / Math.Max(1, ColPx(col))), Math.Min(255, remainingH * 256 / Math.Max(1, RowPx(aData, row))),
                    a.Col1 - 1, a.Row1 - 1, col - 1, row - 1);
            }
            else
            {
                const int emuPerPx = 9525;
                anchor = new XSSFClientAnchor(a.Dx1Pix * emuPerPx, a.Dy1Pix * emuPerPx, remainingW * emuPerPx, remainingH * emuPerPx,
                    a.Col1 - 1, a.Row1 - 1, col - 1, row - 1);
            }
            anchor.AnchorType = a.AnchorType == TFlxAnchorType.MoveAndResize ? AnchorType.MoveAndResize : AnchorType.DontMoveAndResize;
            aDrawing.CreatePicture(anchor, pictureIndex);

            int ColPx(int c)
            {
                XlsSheetData.ColInfo info = aData.GetCol(c, false);
                if (info != null && info.Hidden)
                    return 0;
                int units = info == null || info.Width < 0 ? 2340 : info.Width;
                return (int)Math.Round(units / 256.0 * 7);
            }
        }

        private static int RowPx(XlsSheetData aData, int aRow)
        {
            XlsSheetData.RowInfo info = aData.GetRowInfo(aRow, false);
            int twips = info == null || info.Height < 0 ? 300 : info.Height;
            return twips / 15;
        }

        private void WriteProtection(ISheet aSheet, XlsSheetData aData)
        {
            aSheet.ProtectSheet(aData.ProtectionPassword);
            XSSFSheet x = aSheet as XSSFSheet;
            if (x == null)
                return;
            TSheetProtectionOptions o = aData.ProtectionOptions;
            x.LockScenarios(o.Scenarios);
            x.LockSelectUnlockedCells(!o.SelectUnlockedCells);
            // Selecting locked cells is always blocked here, whereas FlexCel leaves it to the
            // protection options.
            x.LockSelectLockedCells(true);
            x.LockFormatColumns(!o.ColumnFormatting);
        }

        private void WriteCustomProperties()
        {
            IList<TDocumentCustomProperty> props = file.DocumentProperties.CustomProperties;
            if (props.Count == 0)
                return;
            XSSFWorkbook xssf = wb as XSSFWorkbook;
            if (xssf != null)
            {
                foreach (TDocumentCustomProperty p in props)
                    xssf.GetProperties().CustomProperties.AddProperty(p.Name, p.Value ?? string.Empty);
                return;
            }
            HSSFWorkbook hssf = (HSSFWorkbook)wb;
            hssf.CreateInformationProperties();
            CustomProperties custom = hssf.DocumentSummaryInformation.CustomProperties ?? new CustomProperties();
            foreach (TDocumentCustomProperty p in props)
                custom.Put(p.Name, p.Value ?? string.Empty);
            hssf.DocumentSummaryInformation.CustomProperties = custom;
        }

        private static CellRangeAddress Address(TXlsCellRange r)
        {
            return new CellRangeAddress(r.Top - 1, r.Bottom - 1, r.Left - 1, r.Right - 1);
        }

        #region Styles

        private ICellStyle Style(int aXf)
        {
            ICellStyle style;
            if (styles.TryGetValue(aXf, out style))
                return style;
            TFlxFormat f = file.Formats[aXf];
            style = wb.CreateCellStyle();
            style.SetFont(Font(f.Font));
            if (!string.IsNullOrEmpty(f.Format))
                style.DataFormat = dataFormat.GetFormat(f.Format);
            style.Alignment = f.HAlignment == THFlxAlignment.left ? HorizontalAlignment.Left
                : f.HAlignment == THFlxAlignment.center ? HorizontalAlignment.Center
                : f.HAlignment == THFlxAlignment.right ? HorizontalAlignment.Right : HorizontalAlignment.General;
            style.VerticalAlignment = f.VAlignment == TVFlxAlignment.top ? VerticalAlignment.Top
                : f.VAlignment == TVFlxAlignment.center ? VerticalAlignment.Center : VerticalAlignment.Bottom;
            style.WrapText = f.WrapText;
            style.IsLocked = f.Locked;
            style.IsHidden = f.Hidden;
            // Angles from 1 to 90 go out as they are, and angles from 91 to 180 go out as 90 minus
            // the angle, so 120 gives -30. Vertical text (255) is kept only in .xlsx and is
            // dropped in .xls, where FlexCel writes it too.
            if (f.Rotation > 0 && f.Rotation <= 90)
                style.Rotation = (short)f.Rotation;
            else if (f.Rotation > 90 && f.Rotation <= 180)
                style.Rotation = (short)(90 - f.Rotation);
            else if (f.Rotation == 255 && !xls)
                style.Rotation = 255;

            style.BorderLeft = Border(f.Borders.Left.Style);
            style.BorderRight = Border(f.Borders.Right.Style);
            style.BorderTop = Border(f.Borders.Top.Style);
            style.BorderBottom = Border(f.Borders.Bottom.Style);
            SetBorderColors(style, f.Borders);

            Color? fill = f.FillPattern.FgColor.ToRgb();
            if (f.FillPattern.Pattern == TFlxPatternStyle.Solid && fill.HasValue)
            {
                style.FillPattern = FillPattern.SolidForeground;
                if (style is XSSFCellStyle)
                    ((XSSFCellStyle)style).SetFillForegroundColor(XColor(fill.Value));
                else
                    style.FillForegroundColor = IndexOf(f.FillPattern.FgColor, fill.Value);
            }
            styles[aXf] = style;
            return style;
        }

        private void SetBorderColors(ICellStyle aStyle, TFlxBorders aBorders)
        {
            XSSFCellStyle x = aStyle as XSSFCellStyle;
            TFlxOneBorder[] sides = { aBorders.Left, aBorders.Right, aBorders.Top, aBorders.Bottom };
            for (int i = 0; i < 4; i++)
            {
                Color? c = sides[i].Color.ToRgb();
                if (sides[i].Style == TFlxBorderStyle.None || !c.HasValue)
                    continue;
                if (x != null)
                {
                    XSSFColor xc = XColor(c.Value);
                    if (i == 0) x.SetLeftBorderColor(xc);
                    else if (i == 1) x.SetRightBorderColor(xc);
                    else if (i == 2) x.SetTopBorderColor(xc);
                    else x.SetBottomBorderColor(xc);
                }
                else
                {
                    short idx = IndexOf(sides[i].Color, c.Value);
                    if (i == 0) aStyle.LeftBorderColor = idx;
                    else if (i == 1) aStyle.RightBorderColor = idx;
                    else if (i == 2) aStyle.TopBorderColor = idx;
                    else aStyle.BottomBorderColor = idx;
                }
            }
        }

        private IFont Font(TFlxFont aFont)
        {
            string key = aFont.Key;
            IFont font;
            if (fonts.TryGetValue(key, out font))
                return font;
            font = wb.CreateFont();
            font.FontName = aFont.Name;
            font.FontHeight = aFont.Size20;
            font.IsBold = (aFont.Style & TFlxFontStyles.Bold) != 0;
            font.IsItalic = (aFont.Style & TFlxFontStyles.Italic) != 0;
            font.IsStrikeout = (aFont.Style & TFlxFontStyles.StrikeOut) != 0;
            // Only single underline is written, and any other kind leaves the font without
            // underline, whereas FlexCel writes the kind that is set.
            if (aFont.Underline == TFlxUnderline.Single)
                font.Underline = FontUnderlineType.Single;
            Color? c = aFont.Color.ToRgb();
            if (c.HasValue)
            {
                if (font is XSSFFont)
                    ((XSSFFont)font).SetColor(XColor(c.Value));
                else
                    font.Color = IndexOf(aFont.Color, c.Value);
            }
            fonts[key] = font;
            return font;
        }

        /// <summary>
        /// Border styles other than thin and hair are written with no border at all, unlike
        /// FlexCel, which writes each style.
        /// </summary>
        private static BorderStyle Border(TFlxBorderStyle aStyle)
        {
            switch (aStyle)
            {
                case TFlxBorderStyle.Thin:
                    return BorderStyle.Thin;
                case TFlxBorderStyle.Hair:
                    return BorderStyle.Hair;
                default:
                    return BorderStyle.None;
            }
        }

        private static XSSFColor XColor(Color c)
        {
            return new XSSFColor(new[] { c.R, c.G, c.B });
        }

        /// <summary>The .xls palette index for a colour: its own for a palette colour, else the nearest one.</summary>
        private short IndexOf(TExcelColor aColor, Color anRgb)
        {
            if (aColor.IsIndexed)
                return (short)(aColor.PaletteIndex + 7);
            HSSFWorkbook hssf = (HSSFWorkbook)wb;
            NPOI.HSSF.Util.HSSFColor similar = hssf.GetCustomPalette().FindSimilarColor(anRgb.R, anRgb.G, anRgb.B);
            return similar == null ? (short)(TExcelColor.NearestPaletteIndex(anRgb) + 7) : similar.Indexed;
        }

        #endregion
    }
}
