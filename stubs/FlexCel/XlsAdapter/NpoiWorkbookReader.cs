// Part of the FlexCel stand-in (not served by NuGet): reads an .xls or .xlsx workbook with NPOI into XlsFile.
using System;
using System.Drawing;
using System.IO;
using FlexCel.Core;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace FlexCel.XlsAdapter
{
    internal static class NpoiWorkbookReader
    {
        /// <summary>
        /// Only cell values and formats, row heights and outline levels, column widths and hidden
        /// state, merges, sheet visibility, names and custom properties are read; hyperlinks,
        /// images, data validations, cell comments and sheet protection in the file are dropped,
        /// whereas FlexCel loads them.
        /// </summary>
        public static void Read(XlsFile aFile, Stream aStream)
        {
            IWorkbook wb = WorkbookFactory.Create(aStream);
            int[] xfOfStyle = new int[wb.NumCellStyles];
            for (int i = 0; i < xfOfStyle.Length; i++)
                xfOfStyle[i] = -1;

            for (int s = 0; s < wb.NumberOfSheets; s++)
            {
                ISheet sheet = wb.GetSheetAt(s);
                XlsSheetData data = new XlsSheetData(sheet.SheetName);
                data.Visible = wb.IsSheetVeryHidden(s) ? TXlsSheetVisible.VeryHidden
                    : wb.IsSheetHidden(s) ? TXlsSheetVisible.Hidden : TXlsSheetVisible.Visible;
                data.SummaryRowsBelowDetail = sheet.RowSumsBelow;
                aFile.Sheets.Add(data);
                int lastCol = 0;
                for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
                {
                    IRow row = sheet.GetRow(r);
                    if (row == null)
                        continue;
                    if (row.Height != sheet.DefaultRowHeight || row.OutlineLevel > 0)
                    {
                        XlsSheetData.RowInfo info = data.GetRowInfo(r + 1, true);
                        info.OutlineLevel = row.OutlineLevel;
                        if (row.Height != sheet.DefaultRowHeight)
                            info.Height = row.Height;
                    }
                    foreach (ICell cell in row.Cells)
                    {
                        object value = CellValue(cell, cell.CellType);
                        int xf = StyleXf(aFile, wb, cell.CellStyle, xfOfStyle);
                        if (value == null && xf == 0)
                            continue;
                        XlsSheetData.Cell c = data.GetCell(r + 1, cell.ColumnIndex + 1, true);
                        c.Value = value;
                        c.Xf = xf;
                        lastCol = Math.Max(lastCol, cell.ColumnIndex + 1);
                    }
                }
                for (int c = 0; c < lastCol; c++)
                {
                    if (sheet.IsColumnHidden(c))
                        data.GetCol(c + 1, true).Hidden = true;
                    int w = (int)sheet.GetColumnWidth(c);
                    if (w != sheet.DefaultColumnWidth * 256)
                        data.GetCol(c + 1, true).Width = w;
                }
                for (int m = 0; m < sheet.NumMergedRegions; m++)
                {
                    CellRangeAddress a = sheet.GetMergedRegion(m);
                    data.Merges.Add(new TXlsCellRange(a.FirstRow + 1, a.FirstColumn + 1, a.LastRow + 1, a.LastColumn + 1));
                }
            }

            for (int n = 0; n < wb.NumberOfNames; n++)
            {
                IName name = wb.GetNameAt(n);
                if (name.IsFunctionName || string.IsNullOrEmpty(name.RefersToFormula))
                    continue;
                aFile.Names.Add(new TXlsNamedRange(name.NameName, name.SheetIndex < 0 ? 0 : name.SheetIndex + 1, 0, "=" + name.RefersToFormula));
            }

            ReadCustomProperties(aFile, wb);
            if (wb.NumberOfSheets > 0)
                aFile.ActiveSheet = wb.ActiveSheetIndex + 1;
        }

        private static object CellValue(ICell aCell, CellType aType)
        {
            switch (aType)
            {
                case CellType.Numeric:
                    return aCell.NumericCellValue;
                case CellType.String:
                    return aCell.StringCellValue;
                case CellType.Boolean:
                    return aCell.BooleanCellValue;
                case CellType.Error:
                    return FormulaError.ForInt(aCell.ErrorCellValue).String;
                // A formula cell keeps only its cached result, so the formula itself is lost on
                // load; FlexCel keeps the formula.
                case CellType.Formula:
                    return CellValue(aCell, aCell.CachedFormulaResultType);
                default:
                    return null;
            }
        }

        private static int StyleXf(XlsFile aFile, IWorkbook aWb, ICellStyle aStyle, int[] aXfOfStyle)
        {
            if (aStyle == null)
                return 0;
            if (aStyle.Index < aXfOfStyle.Length && aXfOfStyle[aStyle.Index] >= 0)
                return aXfOfStyle[aStyle.Index];
            TFlxFormat fmt = new TFlxFormat();
            IFont font = aStyle.GetFont(aWb);
            fmt.Font.Name = font.FontName;
            fmt.Font.Size20 = (int)Math.Round(font.FontHeight);
            fmt.Font.Style = (font.IsBold ? TFlxFontStyles.Bold : 0) | (font.IsItalic ? TFlxFontStyles.Italic : 0)
                | (font.IsStrikeout ? TFlxFontStyles.StrikeOut : 0);
            // Every underline kind, double ones included, is read as single, while FlexCel keeps
            // the kind.
            fmt.Font.Underline = font.Underline == FontUnderlineType.None ? TFlxUnderline.None : TFlxUnderline.Single;
            Color? fontColor = font is XSSFFont ? ToColor(((XSSFFont)font).GetXSSFColor()) : IndexColor(aWb, font.Color);
            if (fontColor.HasValue)
                fmt.Font.Color = TExcelColor.FromArgb(fontColor.Value.ToArgb());
            if (aStyle.FillPattern == FillPattern.SolidForeground)
            {
                fmt.FillPattern.Pattern = TFlxPatternStyle.Solid;
                Color? fill = aStyle is XSSFCellStyle ? ToColor(((XSSFCellStyle)aStyle).FillForegroundXSSFColor)
                    : IndexColor(aWb, aStyle.FillForegroundColor);
                if (fill.HasValue)
                    fmt.FillPattern.FgColor = TExcelColor.FromArgb(fill.Value.ToArgb());
            }
            fmt.Borders.Left.Style = ToBorder(aStyle.BorderLeft);
            fmt.Borders.Right.Style = ToBorder(aStyle.BorderRight);
            fmt.Borders.Top.Style = ToBorder(aStyle.BorderTop);
            fmt.Borders.Bottom.Style = ToBorder(aStyle.BorderBottom);
            fmt.HAlignment = aStyle.Alignment == HorizontalAlignment.Left ? THFlxAlignment.left
                : aStyle.Alignment == HorizontalAlignment.Center ? THFlxAlignment.center
                : aStyle.Alignment == HorizontalAlignment.Right ? THFlxAlignment.right : THFlxAlignment.general;
            fmt.VAlignment = aStyle.VerticalAlignment == VerticalAlignment.Top ? TVFlxAlignment.top
                : aStyle.VerticalAlignment == VerticalAlignment.Center ? TVFlxAlignment.center : TVFlxAlignment.bottom;
            fmt.WrapText = aStyle.WrapText;
            fmt.Locked = aStyle.IsLocked;
            fmt.Hidden = aStyle.IsHidden;
            int rot = aStyle.Rotation;
            fmt.Rotation = rot < 0 ? 90 - rot : rot;
            string f = aStyle.GetDataFormatString();
            fmt.Format = f == null || f == "General" ? string.Empty : f;
            int xf = aFile.AddFormat(fmt);
            if (aStyle.Index < aXfOfStyle.Length)
                aXfOfStyle[aStyle.Index] = xf;
            return xf;
        }

        /// <summary>
        /// Each border style other than none and hair, such as medium, thick or dashed, is read as
        /// thin; FlexCel keeps each style.
        /// </summary>
        private static TFlxBorderStyle ToBorder(BorderStyle aStyle)
        {
            if (aStyle == BorderStyle.None)
                return TFlxBorderStyle.None;
            return aStyle == BorderStyle.Hair ? TFlxBorderStyle.Hair : TFlxBorderStyle.Thin;
        }

        private static Color? ToColor(XSSFColor aColor)
        {
            if (aColor == null || aColor.IsAuto)
                return null;
            byte[] rgb = aColor.RGB;
            if (rgb == null || rgb.Length < 3)
                return null;
            return Color.FromArgb(255, rgb[0], rgb[1], rgb[2]);
        }

        private static Color? IndexColor(IWorkbook aWb, short anIndex)
        {
            HSSFWorkbook hssf = aWb as HSSFWorkbook;
            if (hssf == null)
                return TExcelColor.PaletteColor(anIndex - 7);
            NPOI.HSSF.Util.HSSFColor c = hssf.GetCustomPalette().GetColor(anIndex);
            if (c == null || anIndex == NPOI.HSSF.Util.HSSFColor.Automatic.Index)
                return null;
            byte[] t = c.RGB;
            return Color.FromArgb(255, t[0], t[1], t[2]);
        }

        private static void ReadCustomProperties(XlsFile aFile, IWorkbook aWb)
        {
            XSSFWorkbook xssf = aWb as XSSFWorkbook;
            if (xssf != null)
            {
                var custom = xssf.GetProperties().CustomProperties;
                if (custom == null || custom.GetUnderlyingProperties() == null)
                    return;
                int pid = 2;
                foreach (var p in custom.GetUnderlyingProperties().GetPropertyList())
                {
                    string value = p.ItemElementName == NPOI.OpenXmlFormats.ItemChoiceType.lpwstr ? p.Item as string : Convert.ToString(p.Item);
                    aFile.DocumentProperties.SetCustomProperty(p.name, TDocumentCustomPropertyType.Text, value, pid++);
                }
                return;
            }
            HSSFWorkbook hssf = aWb as HSSFWorkbook;
            if (hssf != null && hssf.DocumentSummaryInformation != null && hssf.DocumentSummaryInformation.CustomProperties != null)
            {
                int pid = 2;
                foreach (object o in hssf.DocumentSummaryInformation.CustomProperties.Values)
                {
                    NPOI.HPSF.CustomProperty p = o as NPOI.HPSF.CustomProperty;
                    if (p == null || string.IsNullOrEmpty(p.Name))
                        continue;
                    aFile.DocumentProperties.SetCustomProperty(p.Name, TDocumentCustomPropertyType.Text, p.Value == null ? null : Convert.ToString(p.Value), pid++);
                }
            }
        }
    }
}
