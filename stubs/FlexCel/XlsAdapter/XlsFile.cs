// Stand-in for FlexCel's XlsFile (not served by NuGet): only the members this product calls.
// The workbook is kept in memory; NPOI reads it from and writes it to .xls and .xlsx files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using FlexCel.Core;
using FlexCel.Draw;
using NPOI.SS.UserModel;

namespace FlexCel.XlsAdapter
{
    public class XlsFile
    {
        /// <summary>Excel's default column width (8.43 characters) in 1/256 of a character.</summary>
        private const int DefaultColWidth = 2340;
        /// <summary>Excel's default row height (15 pt) in twips.</summary>
        private const int DefaultRowHeight = 300;

        private readonly bool allowOverwritingFiles;
        internal readonly List<XlsSheetData> Sheets = new List<XlsSheetData>();
        internal readonly List<TFlxFormat> Formats = new List<TFlxFormat>();
        private readonly Dictionary<string, int> formatIndex = new Dictionary<string, int>();
        internal readonly List<TXlsNamedRange> Names = new List<TXlsNamedRange>();
        private int activeSheet;

        /// <param name="anAllowOverwritingFiles">False: Save refuses to replace an existing file.</param>
        public XlsFile(bool anAllowOverwritingFiles)
        {
            allowOverwritingFiles = anAllowOverwritingFiles;
            DocumentProperties = new TDocumentProperties();
            Protection = new TProtection(this);
            ResetFormats();
        }

        public TDocumentProperties DocumentProperties { get; }

        public TProtection Protection { get; }

        internal XlsSheetData CurrentSheet
        {
            get
            {
                if (Sheets.Count == 0)
                    throw new InvalidOperationException("No workbook is open: call NewFile or Open first.");
                return Sheets[activeSheet - 1];
            }
        }

        #region Files

        /// <summary>Starts an empty workbook with the given number of sheets.</summary>
        public void NewFile(int aSheetCount)
        {
            Clear();
            for (int i = 1; i <= Math.Max(1, aSheetCount); i++)
                Sheets.Add(new XlsSheetData("Sheet" + i));
            activeSheet = 1;
        }

        public void Open(string aFileName)
        {
            using (FileStream fs = new FileStream(aFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                Open(fs);
        }

        /// <summary>Reads an .xls or .xlsx workbook.</summary>
        public void Open(Stream aStream)
        {
            Clear();
            NpoiWorkbookReader.Read(this, aStream);
            if (Sheets.Count == 0)
                Sheets.Add(new XlsSheetData("Sheet1"));
            if (activeSheet < 1 || activeSheet > Sheets.Count)
                activeSheet = 1;
        }

        /// <summary>Reads delimited text into a workbook of one sheet.</summary>
        /// <param name="aStream">The text.</param>
        /// <param name="aFileFormat">Must be Text.</param>
        /// <param name="aDelimiter">The character between fields.</param>
        /// <param name="aFirstRow">The row the first line goes to.</param>
        /// <param name="aFirstCol">The column the first field goes to.</param>
        /// <param name="aColumnFormats">How each column is read; columns beyond the array are General.</param>
        /// <param name="anEncoding">The text encoding.</param>
        /// <param name="aDetectEncodingFromByteOrderMarks">True: a byte order mark overrides the encoding.</param>
        public void Open(Stream aStream, TFileFormats aFileFormat, char aDelimiter, int aFirstRow, int aFirstCol,
            ColumnImportType[] aColumnFormats, Encoding anEncoding, bool aDetectEncodingFromByteOrderMarks)
        {
            NewFile(1);
            StreamReader reader = new StreamReader(aStream, anEncoding ?? Encoding.UTF8, aDetectEncodingFromByteOrderMarks);
            int row = aFirstRow;
            foreach (List<string> fields in DelimitedTextReader.ReadRecords(reader, aDelimiter))
            {
                for (int i = 0; i < fields.Count; i++)
                {
                    ColumnImportType kind = aColumnFormats != null && i < aColumnFormats.Length ? aColumnFormats[i] : ColumnImportType.General;
                    string s = fields[i];
                    if (s.Length == 0)
                        continue;
                    object value = kind == ColumnImportType.Text ? s : ConvertGeneral(s);
                    CurrentSheet.GetCell(row, aFirstCol + i, true).Value = value;
                }
                row++;
            }
        }

        private static object ConvertGeneral(string s)
        {
            double d;
            if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out d))
                return d;
            bool b;
            if (bool.TryParse(s, out b))
                return b;
            DateTime dt;
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt))
                return dt.ToOADate();
            return s;
        }

        /// <summary>Writes the workbook; ".xls" gives the Excel 97-2003 format, any other name .xlsx.</summary>
        public void Save(string aFileName)
        {
            if (!allowOverwritingFiles && File.Exists(aFileName))
                throw new IOException("The file " + aFileName + " exists and this workbook may not overwrite files.");
            bool xls = string.Equals(Path.GetExtension(aFileName), ".xls", StringComparison.OrdinalIgnoreCase);
            using (FileStream fs = new FileStream(aFileName, FileMode.Create, FileAccess.Write))
                NpoiWorkbookWriter.Write(this, fs, xls);
        }

        /// <summary>Writes the workbook to a stream in the .xlsx format; the stream stays open.</summary>
        public void Save(Stream aStream)
        {
            NpoiWorkbookWriter.Write(this, aStream, false);
        }

        private void Clear()
        {
            Sheets.Clear();
            Names.Clear();
            DocumentProperties.Clear();
            ResetFormats();
            activeSheet = 1;
        }

        private void ResetFormats()
        {
            Formats.Clear();
            formatIndex.Clear();
            AddFormat(new TFlxFormat());
        }

        #endregion

        #region Sheets

        public int SheetCount
        {
            get { return Sheets.Count; }
        }

        /// <summary>The active sheet, 1-based.</summary>
        public int ActiveSheet
        {
            get { return activeSheet; }
            set
            {
                if (value < 1 || value > Sheets.Count)
                    throw new ArgumentOutOfRangeException(nameof(value), "There is no sheet " + value + ".");
                activeSheet = value;
            }
        }

        public string ActiveSheetByName
        {
            get { return CurrentSheet.Name; }
            set
            {
                int index = SheetIndex(value);
                if (index < 1)
                    throw new ArgumentException("There is no sheet named \"" + value + "\".");
                activeSheet = index;
            }
        }

        public string SheetName
        {
            get { return CurrentSheet.Name; }
            set { CurrentSheet.Name = value; }
        }

        public TXlsSheetVisible SheetVisible
        {
            get { return CurrentSheet.Visible; }
            set { CurrentSheet.Visible = value; }
        }

        /// <summary>Adds an empty sheet at the end.</summary>
        public void AddSheet()
        {
            int n = Sheets.Count + 1;
            while (SheetIndex("Sheet" + n) > 0)
                n++;
            Sheets.Add(new XlsSheetData("Sheet" + n));
        }

        internal int SheetIndex(string aName)
        {
            for (int i = 0; i < Sheets.Count; i++)
            {
                if (string.Equals(Sheets[i].Name, aName, StringComparison.OrdinalIgnoreCase))
                    return i + 1;
            }
            return 0;
        }

        /// <summary>True: outline summary rows are below their details.</summary>
        public bool OutlineSummaryRowsBelowDetail
        {
            get { return CurrentSheet.SummaryRowsBelowDetail; }
            set { CurrentSheet.SummaryRowsBelowDetail = value; }
        }

        #endregion

        #region Cells

        /// <summary>The last row with a cell on the active sheet; 0 when no workbook is open.</summary>
        public int RowCount
        {
            get { return Sheets.Count == 0 ? 0 : CurrentSheet.LastRow; }
        }

        /// <summary>The last column with a cell on the active sheet; 0 when no workbook is open.</summary>
        public int ColCount
        {
            get { return Sheets.Count == 0 ? 0 : CurrentSheet.LastCol; }
        }

        public int ColCountInRow(int aRow)
        {
            return CurrentSheet.LastColInRow(aRow);
        }

        /// <summary>The value: a double for numbers and dates, a string, a bool, or null for an empty cell.</summary>
        public object GetCellValue(int aRow, int aCol)
        {
            if (Sheets.Count == 0)
                return null;
            XlsSheetData.Cell cell = CurrentSheet.GetCell(aRow, aCol, false);
            return cell == null ? null : cell.Value;
        }

        public void SetCellValue(int aRow, int aCol, object aValue)
        {
            SetCellValue(activeSheet, aRow, aCol, aValue, -1);
        }

        /// <param name="aRow">1-based row.</param>
        /// <param name="aCol">1-based column.</param>
        /// <param name="aValue">The value.</param>
        /// <param name="aXf">A format index from AddFormat; -1 keeps the cell's format.</param>
        public void SetCellValue(int aRow, int aCol, object aValue, int aXf)
        {
            SetCellValue(activeSheet, aRow, aCol, aValue, aXf);
        }

        public void SetCellValue(int aSheet, int aRow, int aCol, object aValue, int aXf)
        {
            XlsSheetData.Cell cell = Sheets[aSheet - 1].GetCell(aRow, aCol, true);
            cell.Value = NormalizeValue(aValue);
            if (aXf >= 0)
                cell.Xf = CheckXf(aXf);
        }

        private static object NormalizeValue(object aValue)
        {
            if (aValue == null || aValue is DBNull)
                return null;
            if (aValue is string || aValue is bool || aValue is double)
                return aValue;
            if (aValue is DateTime)
                return ((DateTime)aValue).ToOADate();
            if (aValue is TimeSpan)
                return ((TimeSpan)aValue).TotalDays;
            if (aValue is TRichString)
                return ((TRichString)aValue).Value;
            if (aValue is int || aValue is long || aValue is short || aValue is byte || aValue is float
                || aValue is decimal || aValue is uint || aValue is ulong || aValue is ushort || aValue is sbyte)
                return Convert.ToDouble(aValue, CultureInfo.InvariantCulture);
            return aValue.ToString();
        }

        /// <summary>The cell as it shows, with its number format applied.</summary>
        public TRichString GetStringFromCell(int aRow, int aCol)
        {
            return new TRichString(FormattedText(CurrentSheet, aRow, aCol));
        }

        internal string FormattedText(XlsSheetData aSheet, int aRow, int aCol)
        {
            XlsSheetData.Cell cell = aSheet.GetCell(aRow, aCol, false);
            if (cell == null || cell.Value == null)
                return string.Empty;
            if (cell.Value is double)
            {
                string fmt = Formats[EffectiveXf(aSheet, aRow, aCol)].Format;
                if (string.IsNullOrEmpty(fmt))
                    fmt = "General";
                try
                {
                    return new DataFormatter(CultureInfo.CurrentCulture).FormatRawCellContents((double)cell.Value, -1, fmt);
                }
                catch (Exception)
                {
                    return ((double)cell.Value).ToString(CultureInfo.CurrentCulture);
                }
            }
            if (cell.Value is bool)
                return (bool)cell.Value ? "TRUE" : "FALSE";
            return cell.Value.ToString();
        }

        /// <summary>Finds the first cell whose shown text holds (or is) the value; null when none does.</summary>
        /// <param name="aValue">What to look for.</param>
        /// <param name="aRange">Where to look; null for the whole sheet.</param>
        /// <param name="aStart">The cell after which to start; null for the start of the range.</param>
        /// <param name="aByRows">True: search row by row, else column by column.</param>
        /// <param name="aCaseInsensitive">True: upper and lower case match.</param>
        /// <param name="aSearchInFormulas">Kept for the signature; cells hold values only.</param>
        /// <param name="aWholeCellContents">True: the whole text must match.</param>
        public TCellAddress Find(object aValue, TXlsCellRange aRange, TCellAddress aStart, bool aByRows,
            bool aCaseInsensitive, bool aSearchInFormulas, bool aWholeCellContents)
        {
            XlsSheetData sheet = CurrentSheet;
            string what = aValue == null ? string.Empty : aValue.ToString();
            StringComparison cmp = aCaseInsensitive ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
            TXlsCellRange range = aRange ?? new TXlsCellRange(1, 1, Math.Max(1, sheet.LastRow), Math.Max(1, sheet.LastCol));
            int outerFirst = aByRows ? range.Top : range.Left, outerLast = aByRows ? range.Bottom : range.Right;
            int innerFirst = aByRows ? range.Left : range.Top, innerLast = aByRows ? range.Right : range.Bottom;
            bool started = aStart == null;
            for (int o = outerFirst; o <= outerLast; o++)
            {
                for (int i = innerFirst; i <= innerLast; i++)
                {
                    int row = aByRows ? o : i, col = aByRows ? i : o;
                    if (!started)
                    {
                        started = row == aStart.Row && col == aStart.Col;
                        continue;
                    }
                    XlsSheetData.Cell cell = sheet.GetCell(row, col, false);
                    if (cell == null || cell.Value == null)
                        continue;
                    string text = FormattedText(sheet, row, col);
                    bool hit = aWholeCellContents ? string.Equals(text, what, cmp) : text.IndexOf(what, cmp) >= 0;
                    if (hit)
                        return new TCellAddress(row, col);
                }
            }
            return null;
        }

        /// <summary>Removes the rows of the range; the rows below move up.</summary>
        public void DeleteRange(TXlsCellRange aRange, TFlxInsertMode anInsertMode)
        {
            CurrentSheet.DeleteRows(aRange.Top, aRange.Bottom);
        }

        public void MergeCells(int aFirstRow, int aFirstCol, int aLastRow, int aLastCol)
        {
            TXlsCellRange merged = new TXlsCellRange(aFirstRow, aFirstCol, aLastRow, aLastCol);
            List<TXlsCellRange> merges = CurrentSheet.Merges;
            bool grown = true;
            while (grown)
            {
                grown = false;
                for (int i = merges.Count - 1; i >= 0; i--)
                {
                    if (merges[i].Intersects(merged))
                    {
                        TXlsCellRange m = merges[i];
                        merged = new TXlsCellRange(Math.Min(m.Top, merged.Top), Math.Min(m.Left, merged.Left),
                            Math.Max(m.Bottom, merged.Bottom), Math.Max(m.Right, merged.Right));
                        merges.RemoveAt(i);
                        grown = true;
                    }
                }
            }
            if (merged.Top != merged.Bottom || merged.Left != merged.Right)
                merges.Add(merged);
        }

        public void SetAutoFilter(int aRow, int aFirstCol, int aLastCol)
        {
            CurrentSheet.AutoFilter = new TXlsCellRange(aRow, aFirstCol, aRow, Math.Max(aFirstCol, aLastCol));
        }

        public void AddHyperLink(TXlsCellRange aRange, THyperLink aHyperLink)
        {
            CurrentSheet.Links.Add(new XlsSheetData.Link { Range = aRange, HyperLink = aHyperLink });
        }

        #endregion

        #region Formats

        /// <summary>The format of new cells (index 0).</summary>
        public TFlxFormat GetDefaultFormat
        {
            get { return (TFlxFormat)Formats[0].Clone(); }
        }

        /// <summary>Registers a format and returns the index cells are given; an equal format gives the same index.</summary>
        public int AddFormat(TFlxFormat aFormat)
        {
            string key = aFormat.Key;
            int index;
            if (formatIndex.TryGetValue(key, out index))
                return index;
            Formats.Add((TFlxFormat)aFormat.Clone());
            index = Formats.Count - 1;
            formatIndex[key] = index;
            return index;
        }

        public TFlxFormat GetFormat(int aXf)
        {
            return (TFlxFormat)Formats[CheckXf(aXf)].Clone();
        }

        /// <summary>The format index of a cell: its own, else its column's, else 0.</summary>
        public int GetCellFormat(int aRow, int aCol)
        {
            return EffectiveXf(CurrentSheet, aRow, aCol);
        }

        /// <summary>The format a cell shows with.</summary>
        public TFlxFormat GetCellVisibleFormatDef(int aRow, int aCol)
        {
            return GetFormat(GetCellFormat(aRow, aCol));
        }

        public void SetCellFormat(int aRow, int aCol, int aXf)
        {
            CurrentSheet.GetCell(aRow, aCol, true).Xf = CheckXf(aXf);
        }

        public int GetColFormat(int aCol)
        {
            XlsSheetData.ColInfo col = CurrentSheet.GetCol(aCol, false);
            return col == null || col.Xf < 0 ? 0 : col.Xf;
        }

        public void SetColFormat(int aCol, int aXf)
        {
            CurrentSheet.GetCol(aCol, true).Xf = CheckXf(aXf);
        }

        internal int EffectiveXf(XlsSheetData aSheet, int aRow, int aCol)
        {
            XlsSheetData.Cell cell = aSheet.GetCell(aRow, aCol, false);
            if (cell != null && cell.Xf >= 0)
                return cell.Xf;
            XlsSheetData.ColInfo col = aSheet.GetCol(aCol, false);
            return col == null || col.Xf < 0 ? 0 : col.Xf;
        }

        private int CheckXf(int aXf)
        {
            if (aXf < 0 || aXf >= Formats.Count)
                throw new ArgumentOutOfRangeException(nameof(aXf), "There is no format " + aXf + ".");
            return aXf;
        }

        /// <summary>The 1-based entry of the standard palette nearest to the colour.</summary>
        public int NearestColorIndex(Color aColor)
        {
            return TExcelColor.NearestPaletteIndex(aColor);
        }

        #endregion

        #region Columns and rows

        /// <summary>The width in 1/256 of a character.</summary>
        public int GetColWidth(int aCol)
        {
            XlsSheetData.ColInfo col = CurrentSheet.GetCol(aCol, false);
            return col == null || col.Width < 0 ? DefaultColWidth : col.Width;
        }

        /// <param name="aCol">1-based column.</param>
        /// <param name="aWidth">The width in 1/256 of a character; 0 hides the column.</param>
        public void SetColWidth(int aCol, int aWidth)
        {
            CurrentSheet.GetCol(aCol, true).Width = Math.Max(0, Math.Min(aWidth, 255 * 256));
        }

        public void SetColHidden(int aCol, bool aHidden)
        {
            CurrentSheet.GetCol(aCol, true).Hidden = aHidden;
        }

        /// <summary>The height in twips (1/20 pt).</summary>
        public int GetRowHeight(int aRow)
        {
            XlsSheetData.RowInfo info = CurrentSheet.GetRowInfo(aRow, false);
            return info == null || info.Height < 0 ? DefaultRowHeight : info.Height;
        }

        public void SetRowHeight(int aRow, int aHeight)
        {
            CurrentSheet.GetRowInfo(aRow, true).Height = Math.Max(0, Math.Min(aHeight, 409 * 20));
        }

        /// <summary>True: the row has no fixed height and Excel fits it to its contents.</summary>
        public void SetAutoRowHeight(int aRow, bool anAutoHeight)
        {
            if (anAutoHeight)
                CurrentSheet.GetRowInfo(aRow, true).Height = -1;
            else
                CurrentSheet.GetRowInfo(aRow, true).Height = GetRowHeight(aRow);
        }

        public void SetRowOutlineLevel(int aRow, int aLevel)
        {
            CurrentSheet.GetRowInfo(aRow, true).OutlineLevel = Math.Max(0, Math.Min(7, aLevel));
        }

        public void AutofitCol(int aCol, bool anIgnoreStringsWithLineBreaks, double anAdjustment)
        {
            AutofitCol(aCol, aCol, anIgnoreStringsWithLineBreaks, anAdjustment);
        }

        /// <summary>Widens or narrows the columns to their longest text, times the adjustment.</summary>
        public void AutofitCol(int aFirstCol, int aLastCol, bool anIgnoreStringsWithLineBreaks, double anAdjustment)
        {
            XlsSheetData sheet = CurrentSheet;
            for (int c = aFirstCol; c <= aLastCol; c++)
            {
                double widest = 0;
                foreach (KeyValuePair<int, SortedDictionary<int, XlsSheetData.Cell>> row in sheet.Rows)
                {
                    if (!row.Value.ContainsKey(c) || InMerge(sheet, row.Key, c))
                        continue;
                    string text = FormattedText(sheet, row.Key, c);
                    if (anIgnoreStringsWithLineBreaks && text.IndexOf('\n') >= 0)
                        continue;
                    TFlxFormat fmt = Formats[EffectiveXf(sheet, row.Key, c)];
                    foreach (string line in text.Split('\n'))
                        widest = Math.Max(widest, TextWidth(line, fmt));
                }
                if (widest > 0)
                    SetColWidth(c, (int)Math.Round(widest * anAdjustment));
            }
        }

        public void AutofitRow(int aRow, bool anAutofitNotAutofittingRows, double anAdjustment)
        {
            AutofitRow(aRow, aRow, anAutofitNotAutofittingRows, true, anAdjustment, 0, -1, -1);
        }

        /// <summary>Sets the rows to the height of their tallest cell.</summary>
        /// <param name="aFirstRow">First row.</param>
        /// <param name="aLastRow">Last row.</param>
        /// <param name="anAutofitNotAutofittingRows">True: rows with a fixed height are fitted too.</param>
        /// <param name="aKeepHeightAutomatic">Kept for the signature; the fitted height is written.</param>
        /// <param name="anAdjustment">Factor applied to the fitted height.</param>
        /// <param name="anAdjustmentFixed">Twips added to the fitted height.</param>
        /// <param name="aMinHeight">Smallest height in twips; negative for none.</param>
        /// <param name="aMaxHeight">Largest height in twips; negative for none.</param>
        public void AutofitRow(int aFirstRow, int aLastRow, bool anAutofitNotAutofittingRows, bool aKeepHeightAutomatic,
            double anAdjustment, int anAdjustmentFixed, int aMinHeight, int aMaxHeight)
        {
            XlsSheetData sheet = CurrentSheet;
            for (int r = aFirstRow; r <= aLastRow; r++)
            {
                XlsSheetData.RowInfo info = sheet.GetRowInfo(r, false);
                if (!anAutofitNotAutofittingRows && info != null && info.Height >= 0)
                    continue;
                SortedDictionary<int, XlsSheetData.Cell> cells;
                int height = DefaultRowHeight;
                if (sheet.Rows.TryGetValue(r, out cells))
                {
                    foreach (KeyValuePair<int, XlsSheetData.Cell> c in cells)
                    {
                        if (c.Value.Value == null || InMerge(sheet, r, c.Key))
                            continue;
                        TFlxFormat fmt = Formats[EffectiveXf(sheet, r, c.Key)];
                        string text = FormattedText(sheet, r, c.Key);
                        int lines = 0;
                        double available = GetColWidth(c.Key);
                        foreach (string line in text.Split('\n'))
                        {
                            double w = TextWidth(line, fmt);
                            lines += fmt.WrapText && available > 0 ? Math.Max(1, (int)Math.Ceiling(w / available)) : 1;
                        }
                        height = Math.Max(height, (int)Math.Round(lines * fmt.Font.Size20 * DefaultRowHeight / 220.0));
                    }
                }
                height = (int)Math.Round(height * anAdjustment) + anAdjustmentFixed;
                if (aMinHeight >= 0)
                    height = Math.Max(height, aMinHeight);
                if (aMaxHeight >= 0)
                    height = Math.Min(height, aMaxHeight);
                SetRowHeight(r, height);
            }
        }

        /// <summary>
        /// An estimate of the text width in 1/256 of a character of the default font: characters
        /// scaled by the font size, wide letters and bold counted wider, plus the cell margin.
        /// </summary>
        private static double TextWidth(string aText, TFlxFormat aFormat)
        {
            double units = 0;
            foreach (char ch in aText)
            {
                if (char.IsUpper(ch) || ch == 'm' || ch == 'w' || ch == '@' || ch > 0x2E80)
                    units += 1.3;
                else if (ch == 'i' || ch == 'l' || ch == 'j' || ch == '.' || ch == ',' || ch == '\'' || ch == '|' || ch == '!' || ch == ' ')
                    units += 0.5;
                else
                    units += 1.0;
            }
            double scale = aFormat.Font.Size20 / 220.0;
            if ((aFormat.Font.Style & TFlxFontStyles.Bold) != 0)
                scale *= 1.1;
            return (units * scale + 0.7) * 256;
        }

        private static bool InMerge(XlsSheetData aSheet, int aRow, int aCol)
        {
            foreach (TXlsCellRange m in aSheet.Merges)
            {
                if (m.Contains(aRow, aCol))
                    return true;
            }
            return false;
        }

        #endregion

        #region Names, validations and pictures

        /// <summary>The 1-based index of a name, or -1.</summary>
        /// <param name="aName">The name.</param>
        /// <param name="aNameSheetIndex">0 for a workbook name, else the sheet the name is local to.</param>
        public int FindNamedRange(string aName, int aNameSheetIndex)
        {
            for (int i = 0; i < Names.Count; i++)
            {
                if (Names[i].NameSheetIndex == aNameSheetIndex && string.Equals(Names[i].Name, aName, StringComparison.OrdinalIgnoreCase))
                    return i + 1;
            }
            return -1;
        }

        public TXlsNamedRange GetNamedRange(int anIndex)
        {
            TXlsNamedRange name = Names[anIndex - 1];
            TXlsNamedRange result = new TXlsNamedRange(name.Name, name.NameSheetIndex, name.OptionFlags, name.RangeFormula);
            result.SheetIndex = result.SheetName == null ? activeSheet : SheetIndex(result.SheetName);
            return result;
        }

        /// <summary>Adds the name, or replaces the one with the same name and scope.</summary>
        public void SetNamedRange(TXlsNamedRange aRange)
        {
            TXlsNamedRange copy = new TXlsNamedRange(aRange.Name, aRange.NameSheetIndex, aRange.OptionFlags, aRange.RangeFormula);
            int existing = FindNamedRange(aRange.Name, aRange.NameSheetIndex);
            if (existing > 0)
                Names[existing - 1] = copy;
            else
                Names.Add(copy);
        }

        public void AddDataValidation(TXlsCellRange aRange, TDataValidationInfo aValidation)
        {
            CurrentSheet.Validations.Add(new XlsSheetData.Validation { Range = aRange, Info = aValidation });
        }

        /// <summary>Removes the validation from the cells of the range; the rest of each validation stays.</summary>
        public void ClearDataValidation(TXlsCellRange aRange)
        {
            List<XlsSheetData.Validation> list = CurrentSheet.Validations;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                TXlsCellRange r = list[i].Range;
                if (!r.Intersects(aRange))
                    continue;
                TDataValidationInfo info = list[i].Info;
                list.RemoveAt(i);
                if (r.Top < aRange.Top)
                    list.Add(new XlsSheetData.Validation { Range = new TXlsCellRange(r.Top, r.Left, aRange.Top - 1, r.Right), Info = info });
                if (r.Bottom > aRange.Bottom)
                    list.Add(new XlsSheetData.Validation { Range = new TXlsCellRange(aRange.Bottom + 1, r.Left, r.Bottom, r.Right), Info = info });
                int top = Math.Max(r.Top, aRange.Top), bottom = Math.Min(r.Bottom, aRange.Bottom);
                if (r.Left < aRange.Left)
                    list.Add(new XlsSheetData.Validation { Range = new TXlsCellRange(top, r.Left, bottom, aRange.Left - 1), Info = info });
                if (r.Right > aRange.Right)
                    list.Add(new XlsSheetData.Validation { Range = new TXlsCellRange(top, aRange.Right + 1, bottom, r.Right), Info = info });
            }
        }

        public void AddImage(Image anImage, TImageProperties aProperties)
        {
            AddPicture(TGdipUIImage.ToPng(anImage), aProperties);
        }

        /// <summary>Adds the picture; its data is copied, so the image may be disposed afterwards.</summary>
        public void AddImage(TUIImage anImage, TImageProperties aProperties)
        {
            AddPicture(anImage.GetPngData(), aProperties);
        }

        private void AddPicture(byte[] aPng, TImageProperties aProperties)
        {
            CurrentSheet.Pictures.Add(new XlsSheetData.Picture { Png = aPng, Anchor = aProperties.Anchor });
        }

        #endregion
    }
}
