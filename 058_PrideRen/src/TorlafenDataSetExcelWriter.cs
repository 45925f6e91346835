/*
 * Builds a spreadsheet workbook from a data set and writes it to a file or stream, using FlexCel's
 * XlsFile for cells, formats, merges and images, and Aspose.Svg for icons that only have SVG data.
 * A typical pass has four steps: StartDocument creates the sheets and the text-measuring graphics;
 * WriteTable or WriteDataTable writes headers and rows through CreateColumnHeaders, CreateXlsRows
 * and CreateXlsRowValues; EndDocument writes the footer and frees the graphics; then the workbook
 * is saved. The instance fields CurRow, DataSet, DefaultFormat, _xls and _errors carry state
 * between these steps, so GetTextSize and the format helpers need StartDocument to have run first.
 * Problems that do not stop the export are collected in _errors and thrown as an exception after
 * the file has been saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Svg;
using Aspose.Svg.Converters;
using Aspose.Svg.Rendering;
using Aspose.Svg.Rendering.Image;
using Aspose.Svg.Saving;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using FlexCel.Core;
using FlexCel.Draw;
using FlexCel.XlsAdapter;
using TXlsCellRange = FlexCel.Core.TXlsCellRange;

namespace PrideRen
{
    /// <summary>
    /// Holds one workbook in _xls and reuses it across calls. Each StartDocument call wipes it with
    /// NewFile, so anything written before is lost unless it was saved first.
    /// </summary>
    public class AlfaDataSetExcelWriter
    {
        /// <summary>
        /// Name of the data set column whose value is counted per severity when IsDataQualityView
        /// is set.
        /// </summary>
        private const string DataQualityString = "DataQualityMaxSeverity";
        /// <summary>
        /// Name of the enumeration whose translated items seed DataQualityCount, one key per item
        /// with a count of zero.
        /// </summary>
        private const string DataQualityRuleSeverity = "DataQualityRuleSeverity";
        /// <summary>
        /// Passed as the password by ProtectSheet when sheet protection is turned on.
        /// </summary>
        private const string ProtectionPassword = "SHEET_PROTECTION_PASSWORD";

        /// <summary>
        /// Caches the palette index that FlexCel picks for each Color, so NearestColorIndex runs
        /// only once per distinct color.
        /// </summary>
        protected class ColorToIndexHash
        {
            private readonly Hashtable _colorToIndexTable = new Hashtable();

            /// <summary>
            /// Returns -1 for a null file, for Color.Empty and when the lookup throws. A found
            /// index is stored in the table, and later calls for that color get it from the table
            /// without consulting aXlsFile again.
            /// </summary>
            public int GetOrCreateColorIndex(XlsFile aXlsFile, Color aColor)
            {
                if (aXlsFile == null)
                {
                    return -1;
                }
                if (aColor.IsEmpty)
                {
                    return -1;
                }
                if (_colorToIndexTable.ContainsKey(aColor))
                {
                    return (int)_colorToIndexTable[aColor];
                }
                var lIndex = -1;
                try
                {
                    // On a failure the color is not added to the table, so the next call for that
                    // color tries the lookup again.
                    lIndex = aXlsFile.NearestColorIndex(aColor);
                    _colorToIndexTable.Add(aColor, lIndex);
                    return lIndex;
                }
                catch (Exception)
                {
                }
                return -1;
            }
        }

        /// <summary>
        /// Wraps XlsFile.AddFormat and keeps no indices of its own: each call hands the format to
        /// the file and returns the index the file gives back.
        /// </summary>
        protected class FormatHash
        {
            public int GetOrCreateFormatIndex(ref XlsFile aXlsFile, TFlxFormat aFormat)
            {
                var idx = aXlsFile.AddFormat(aFormat);
                return idx;
            }
        }

        /// <summary>
        /// Static, so all writers in the process share it; ActivateLicense sets it once the Aspose
        /// license has been loaded.
        /// </summary>
        protected static bool bLicenseActivated;
        protected readonly ColorToIndexHash ColorsHash = new ColorToIndexHash();
        protected readonly FormatHash FormatsHash = new FormatHash();
        private bool _bNumberColumn;
        private readonly AlfaStrArray _iconUrls = new AlfaStrArray();
        /// <summary>
        /// Row currently being written, 1-based. It is recomputed as RowCount + 1 before each
        /// header block and each data row, and the image, validation and summary-line code reads it
        /// to place its output.
        /// </summary>
        protected int CurRow;
        /// <summary>
        /// Data set being exported. GetCellFormat reads its sum-row and SumCol information, so it
        /// must be set before any row is formatted.
        /// </summary>
        protected AlfaDataSet DataSet;
        /// <summary>
        /// Workbook default format captured by StartDocument. Every derived format starts as a
        /// Clone of it, so changes never reach the default itself.
        /// </summary>
        protected TFlxFormat DefaultFormat;
        /// <summary>
        /// Counts rows per translated data quality severity. The keys come from the severity
        /// enumeration, and only keys that already exist are incremented.
        /// </summary>
        private IDictionary<string, int> dataQualityCounts = new Dictionary<string, int>();
        private string _caption = "";
        private bool _addHeaderFooter;
        private AlfaModelSource _ms;
        /// <summary>
        /// ARGB transparent as an Excel color. The format helpers use it as the marker for 'no
        /// color set' and replace it with a real color.
        /// </summary>
        private readonly TExcelColor _transparentExcelColor = TExcelColor.FromArgb(Color.Transparent.ToArgb());
        private readonly PORenderSettings _renderSettings;
        private string _subCaption = "";
        private bool _useGroupping = true;
        /// <summary>
        /// Off-screen 100x100 bitmap graphics used only to measure text. StartDocument creates it
        /// and EndDocument disposes of it.
        /// </summary>
        private Graphics _serviceGraphics;
        private Bitmap _serviceImage;
        /// <summary>
        /// Workbook used by every overload that takes no XlsFile; the Xls property can swap it.
        /// </summary>
        private XlsFile _xls = new XlsFile(true);
        private bool _dataQualityView;
        /// <summary>
        /// Message collected during export. After saving, WriteXls and WriteDataTable throw a
        /// non-empty value as a PrideRenException.
        /// </summary>
        private string _errors = string.Empty;
        /// <summary>
        /// Row source for WriteDataTable, called with 0, 1, 2 and so on until it returns null.
        /// </summary>
        public DataTableRowProvider DataTableRowProvider;
        /// <summary>
        /// When set, WriteTable adds drop-down list validations for columns that have a value
        /// range.
        /// </summary>
        public bool DataValidation;

        /// <summary>
        /// Only stores the model source and the render settings; the workbook itself is the XlsFile
        /// created with the field.
        /// </summary>
        public AlfaDataSetExcelWriter(AlfaModelSource aMs, PORenderSettings aRenderSettings)
        {
            _ms = aMs;
            _renderSettings = aRenderSettings;
        }

        /// <summary>
        /// The getter casts the stored IDictionary back to a Dictionary. The setter only accepts a
        /// Dictionary, so the cast holds for any value assigned through it.
        /// </summary>
        public Dictionary<string, int> DataQualityCount
        {
            get
            {
                return (Dictionary<string, int>)dataQualityCounts;
            }
            set
            {
                dataQualityCounts = value;
            }
        }

        /// <summary>
        /// When true, WriteTable seeds and fills DataQualityCount and writes one summary line for
        /// each severity whose count is above zero.
        /// </summary>
        public bool IsDataQualityView
        {
            get { return _dataQualityView; }
            set { _dataQualityView = value; }
        }
        /// <summary>
        /// Rejects null or empty data sets and those with more than 250 columns or more than 64000
        /// rows. For example, 251 columns or 64001 rows throws, while exactly 250 columns and 64000
        /// rows pass.
        /// </summary>
        public static void CheckDataSet(AlfaDataSet aDs)
        {
            if (AlfaDataSet.IsNullOrEmpty(aDs))
                throw new PrideRenException(Tr.Translate("Data set is empty."));
            bool lTooLarge = aDs.Columns.Count > 250 || aDs.Count > 64000;
            if (lTooLarge)
                throw new QuanoLix.AlfaSolutionException(Tr.Translate("Your dataset is too large to be exported to MS Excel."));
        }

        /// <summary>
        /// Read by InsertDocumentHeader and EndDocument. Header and footer text are written only
        /// for HTML exports that have a model source.
        /// </summary>
        public bool AddHeaderFooter
        {
            get { return _addHeaderFooter; }
            set { _addHeaderFooter = value; }
        }

        public AlfaModelSource Ms
        {
            get { return _ms; }
            set { _ms = value; }
        }

        public XlsFile Xls
        {
            get { return _xls; }
            set { _xls = value; }
        }

        /// <summary>
        /// List of icon strings, cleared by StartDocument.
        /// </summary>
        public AlfaStrArray IconUrls
        {
            get { return _iconUrls; }
        }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        public string SubCaption
        {
            get { return _subCaption; }
            set { _subCaption = value; }
        }
        /// <summary>
        /// When true, rows are written recursively with Excel outline levels. When false, only the
        /// values of the top-level rows are written.
        /// </summary>
        public bool UseGroupping
        {
            get { return _useGroupping; }
            set { _useGroupping = value; }
        }

        /// <summary>
        /// WriteTable overwrites this from the data set info's ShowRowNumbers. A value set
        /// beforehand only matters for calls that skip WriteTable, such as calling
        /// CreateColumnHeaders directly.
        /// </summary>
        public bool NumberColumns
        {
            get { return _bNumberColumn; }
            set { _bNumberColumn = value; }
        }
        /// <summary>
        /// Chooses the AutofitRow overload used after each data row: the ranged one with a 1000
        /// limit when true, the single-row one otherwise.
        /// </summary>
        public bool IsXLS { get; set; }

        /// <summary>Protects the sheet <see cref="sheet">at the specified index</see> - Renders the sheet "Read Only".</summary>
        /// <param name="sheet">The index of the sheet to protect within the excel file.
        /// This index is not the same as the WorksheetName displayed on the tab in Excel.</param>
        public void ProtectSheet(int sheet)
        {
            ProtectSheet(_xls, sheet);
        }

        /// <summary>
        /// Leaves ActiveSheet on the protected sheet. Protection applies to cells whose format is
        /// Locked; the writers set Locked on header and data cells, while GetCellFormat on its own
        /// returns cells unlocked.
        /// </summary>
        public static void ProtectSheet(XlsFile xlsFile, int sheet)
        {
            xlsFile.ActiveSheet = sheet;

            // The options start from the constructor called with false, and then four flags are
            // turned on; every other option keeps the value the constructor gave it.
            var op = new TSheetProtectionOptions(false)
            {
                Contents = true,
                Scenarios = true,
                SelectUnlockedCells = true,
                ColumnFormatting = true
            };

            xlsFile.Protection.SetSheetProtection(ProtectionPassword, op);
        }

        /// <summary>
        /// Switches ActiveSheet first, so the visibility change and any later writes apply to that
        /// sheet.
        /// </summary>
        public void SetSheetVisibility(XlsFile xlsFile, int sheet, bool isVisible)
        {
            xlsFile.ActiveSheet = sheet;
            xlsFile.SheetVisible = isVisible ? TXlsSheetVisible.Visible : TXlsSheetVisible.Hidden;
        }

        /// <summary>
        /// Acts on whatever sheet is active on _xls at the time of the call.
        /// </summary>
        public void SetSheetVisibility(bool isVisible)
        {
            _xls.SheetVisible = isVisible ? TXlsSheetVisible.Visible : TXlsSheetVisible.Hidden;
        }

        public void SetFormat(int row, int col, bool locked, bool hidden)
        {
            SetFormat(_xls, row, col, locked, hidden);
        }

        public void SetFormat(int row, int col, bool locked, bool hidden, TFlxFontStyles aFontStyle)
        {
            SetFormat(_xls, row, col, locked, hidden, aFontStyle);
        }

        /// <summary>
        /// Reads the cell's visible format, changes only its Hidden and Locked flags and registers
        /// the result as a format. Font, fill and number format stay as they were.
        /// </summary>
        public void SetFormat(XlsFile xls1, int row, int col, bool locked, bool hidden)
        {
            var format = xls1.GetCellVisibleFormatDef(row, col);
            format.Hidden = hidden;
            format.Locked = locked;
            xls1.SetCellFormat(row, col, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
        }

        /// <summary>
        /// Works like the overload above, but also adds aFontStyle to the existing style with a
        /// bitwise OR. A cell that is already italic and gets Bold ends up bold italic, and no
        /// style is ever removed here.
        /// </summary>
        public void SetFormat(XlsFile xls1, int row, int col, bool locked, bool hidden, TFlxFontStyles aFontStyle)
        {
            var format = xls1.GetCellVisibleFormatDef(row, col);
            format.Hidden = hidden;
            format.Locked = locked;
            format.Font.Style = format.Font.Style | aFontStyle;
            xls1.SetCellFormat(row, col, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
        }

        /// <summary>
        /// Takes the format currently set on column 1, sets its Hidden flag and applies the result
        /// to column col. StartDocument calls it with column 1.
        /// </summary>
        public void SetColFormat(XlsFile xls1, int col, bool hidden)
        {
            var format = xls1.GetFormat(xls1.GetColFormat(1));
            format.Hidden = hidden;
            xls1.SetColFormat(col, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
        }

        public void SetColFormat(int col, bool hidden)
        {
            SetColFormat(_xls, col, hidden);
        }

        /// <summary>
        /// Visits rows 1 through RowCount of column col and rewrites each cell's format with the
        /// new Locked flag. With RowCount 0 nothing changes, and rows added later keep their own
        /// formats.
        /// </summary>
        public void SetColLocked(XlsFile xls1, int col, bool locked)
        {
            var rowCnt = xls1.RowCount;
            for (var i = 1; i <= rowCnt; i++)
            {
                var format = xls1.GetFormat(xls1.GetCellFormat(i, col));
                format.Locked = locked;
                xls1.SetCellFormat(i, col, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
            }
        }

        public void SetColLocked(int col, bool locked)
        {
            SetColLocked(_xls, col, locked);
        }

        public XlsFile StartDocument(int numberOfSheets)
        {
            return StartDocument(numberOfSheets, false);
        }

        /// <summary>
        /// Resets the workbook to numberOfSheets sheets, plus one more when the view summary is
        /// requested; for example, two sheets with a summary gives three. Sheet 1 is named Export,
        /// and when numberOfSheets is 2 or more, sheet numberOfSheets is named ExportDefinition.
        /// </summary>
        public XlsFile StartDocument(int numberOfSheets, bool bViewSummarySheet)
        {
            var numberOfSheetsFinal = numberOfSheets;
            if (bViewSummarySheet)
            {
                numberOfSheetsFinal++;
            }
            _iconUrls.Clear();
            _errors = string.Empty;
            var xlsFile = _xls;
            // NewFile discards any previous content of _xls, so one writer instance can produce
            // several documents in turn.
            xlsFile.NewFile(numberOfSheetsFinal);
            xlsFile.ActiveSheet = 1;
            xlsFile.SheetName = @"Export";
            InitColorHash(xlsFile);
            DefaultFormat = xlsFile.GetDefaultFormat;
            // The measuring graphics are created only when missing. EndDocument disposes of them
            // and sets the field to null, so the next StartDocument creates a new pair.
            if (_serviceGraphics == null)
            {
                _serviceImage = new Bitmap(100, 100);
                _serviceGraphics = Graphics.FromImage(_serviceImage);
            }

            // Runs while sheet 1 is active, so with two sheets the Hidden flag is set on column 1
            // of sheet 1.
            if (numberOfSheets == 2)
            {
                SetColFormat(1, true);
            }
            // The caption and sub-caption go into the next free rows of the column numbered
            // numberOfSheets: column 1 for a one-sheet export, column 2 when two sheets are
            // requested. The sub-caption is written only when a caption exists.
            if (_renderSettings.ExportType == AlfaExportType.Html)
            {
                if (_caption != "")
                {
                    xlsFile.SetCellValue(xlsFile.RowCount + 1, numberOfSheets, _caption);
                    if (_subCaption != "")
                    {
                        xlsFile.SetCellValue(xlsFile.RowCount + 1, numberOfSheets, _subCaption);
                    }
                }
            }
            // The method returns with sheet numberOfSheets active, so the table written next lands
            // on ExportDefinition when there are two or more sheets, and on Export otherwise. The
            // extra summary sheet is never made active here.
            if (numberOfSheets >= 2)
            {
                xlsFile.ActiveSheet = numberOfSheets;
                xlsFile.SheetName = @"ExportDefinition";
                SetColFormat(1, true);
            }
            else
            {
                xlsFile.ActiveSheet = 1;
            }

            return xlsFile;
        }

        /// <summary>
        /// Fills the color cache in advance with transparent and the scheme's header background, so
        /// these two lookups run against the new file before any row is formatted.
        /// </summary>
        private void InitColorHash(XlsFile xls1)
        {
            ColorsHash.GetOrCreateColorIndex(xls1, Color.Transparent);
            ColorsHash.GetOrCreateColorIndex(xls1, AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1);
        }

        public XlsFile StartDocument()
        {
            return StartDocument(1);
        }
        /// <summary>
        /// Makes sheet 1 active before anything else, so the footer goes onto sheet 1 whichever
        /// sheet the table was written to.
        /// </summary>
        public void EndDocument(XlsFile xls1, int numberOfSheets)
        {
            xls1.ActiveSheet = 1;

            if (_renderSettings.ExportType == AlfaExportType.Html)
            {
                if (_ms != null && _addHeaderFooter)
                {
                    var htmlHeader = _ms.ViewManager.GetXmlObjectDef(@"HtmlExportFooter");
                    if (htmlHeader != null && htmlHeader.XmlDef != string.Empty)
                    {
                        // The lazy pattern removes every span from '<' to the next '>', newlines
                        // included, and leaves only the text; for example, '<p>Total <b>5</b></p>'
                        // becomes 'Total 5'. The footer goes below the last used row, in the
                        // column numbered numberOfSheets.
                        var htmlFooter = Regex.Replace(htmlHeader.XmlDef, "<(.|\\n)*?>", string.Empty);
                        xls1.SetCellValue(xls1.RowCount+1, numberOfSheets, htmlFooter);
                        SetFormat(xls1.RowCount, numberOfSheets, true, false);
                    }
                }
            }

            // The measuring Graphics and its bitmap are disposed here; the next StartDocument
            // creates new ones.
            _serviceGraphics?.Dispose();
            _serviceGraphics = null;
            _serviceImage?.Dispose();
            _serviceImage = null;
        }

        /// <summary>
        /// Writes the stored HTML header definition, with its tags stripped the same way as the
        /// footer in EndDocument, into column 1 of the next free row of the active sheet. Nothing
        /// is written for other export types, without a model source, or when AddHeaderFooter is
        /// false.
        /// </summary>
        public void InsertDocumentHeader(XlsFile xls1, int numberOfSheets)
        {
            if (_renderSettings.ExportType == AlfaExportType.Html)
            {
                if (_ms != null && _addHeaderFooter)
                {
                    var htmlHeader = _ms.ViewManager.GetXmlObjectDef(@"HtmlExportHeader");
                    if (htmlHeader != null && htmlHeader.XmlDef != string.Empty)
                    {
                        var htmlHeaderExport = Regex.Replace(htmlHeader.XmlDef, "<(.|\\n)*?>", string.Empty);
                        xls1.SetCellValue(xls1.RowCount+1, 1, htmlHeaderExport);
                        SetFormat(xls1.RowCount, 1, true, false);
                    }
                }
            }
        }

        public void InsertDocumentHeader(int numberOfSheets)
        {
            InsertDocumentHeader(_xls, numberOfSheets);
        }

        public void EndDocument(XlsFile xlsFile)
        {
            EndDocument(xlsFile, 1);
        }
        public void EndDocument()
        {
            EndDocument(_xls, 1);
        }

        public void EndDocument(int numberOfSheets)
        {
            EndDocument(_xls, numberOfSheets);
        }

        /// <summary>
        /// The overloads below only fill in defaults (no legend, objIdEnabled false, no view
        /// summary) and end in one of the three five-argument WriteXls methods.
        /// </summary>
        public void WriteXls(string aFileName, AlfaDataSet aDataSet)
        {
            WriteXls(aFileName, aDataSet, (AlfaPOLegend)null);
        }

        public void WriteXls(Stream xlsStream, AlfaDataSet aDataSet)
        {
            WriteXls(xlsStream, aDataSet, (AlfaPOLegend)null);
        }

        public void SaveDocument(string aFileName)
        {
            _xls?.Save(aFileName);
        }

        public void SaveDocument(Stream xlsStream)
        {
            _xls?.Save(xlsStream);
        }

        public void WriteXls(string aFileName, AlfaDataSet aDataSet, bool objIdEnabled)
        {
            WriteXls(aFileName, aDataSet, null, objIdEnabled);
        }

        public void WriteXls(string aFileName, AlfaDataSet aDataSet, AlfaPOLegend aLegend)
        {
            WriteXls(aFileName, aDataSet, aLegend, false);
        }

        public void WriteXls(string aFileName, AlfaDataSet aDataSet, AlfaPOLegend aLegend, AlfaViewSummary aViewSummary)
        {
            WriteXls(aFileName, aDataSet, aLegend, false, aViewSummary);
        }

        public void WriteXls(string aFileName, AlfaDataSet aDataSet, AlfaPOLegend aLegend, bool objIdEnabled)
        {
            WriteXls(aFileName, aDataSet, aLegend, objIdEnabled, null);
        }

        public void WriteXls(Stream xlsStream, AlfaDataSet aDataSet, AlfaPOLegend aLegend)
        {
            WriteXls(xlsStream, aDataSet, aLegend, false);
        }

        public void WriteXls(Stream xlsStream, AlfaDataSet aDataSet, AlfaPOLegend aLegend, AlfaViewSummary aViewSummary)
        {
            WriteXls(xlsStream, aDataSet, aLegend, false, aViewSummary);
        }

        public void WriteXls(Stream xlsStream, AlfaDataSet aDataSet, AlfaPOLegend aLegend, bool objIdEnabled)
        {
            WriteXls(xlsStream, aDataSet, aLegend, objIdEnabled, null);
        }

        /// <summary>
        /// Builds the workbook, then saves it in the finally block, so the file is written even
        /// when building throws. Messages collected in _errors are thrown only after the save.
        /// </summary>
        public void WriteXls(string aFileName, AlfaDataSet aDataSet, AlfaPOLegend aLegend, bool objIdEnabled, AlfaViewSummary aViewSummary)
        {
            DataSet = aDataSet;
            var xlsFile = _xls;
            try
            {
                WriteXls(xlsFile, aDataSet, aLegend, objIdEnabled, aViewSummary);
            }
            finally
            {
                if (xlsFile!=null)
                {
                    // Above the .xls limits of 65536 rows or 256 columns, the name is changed to
                    // .xlsx; for example, a 70000-row set aimed at report.xls is saved as
                    // report.xlsx. Rows are counted with the data set's own Count.
                    if ((aDataSet.Count>65535) || (aDataSet.Columns.Count>255))
                    {
                        var fh = new FileInfo(aFileName);
                        if (fh.Extension == @".xls")
                        {
                            aFileName = aFileName.Replace(@".xls", @".xlsx");
                        }
                    }

                    xlsFile.Save(aFileName);

                    if (!string.IsNullOrEmpty(_errors))
                    {
                        throw new PrideRenException(_errors);
                    }
                }
            }
        }

        /// <summary>
        /// Stream version of the method above: the same save in the finally block and the same
        /// throw of _errors afterwards, with no extension change because a stream has no file name.
        /// </summary>
        public void WriteXls(Stream xlsStream, AlfaDataSet aDataSet, AlfaPOLegend aLegend, bool objIdEnabled, AlfaViewSummary aViewSummary)
        {
            DataSet = aDataSet;
            var xlsFile = _xls;
            try
            {
                WriteXls(xlsFile, aDataSet, aLegend, objIdEnabled, aViewSummary);
            }
            finally
            {
                if (xlsFile != null)
                {
                    xlsFile.Save(xlsStream);
                    if (!string.IsNullOrEmpty(_errors))
                    {
                        throw new PrideRenException(_errors);
                    }
                }
            }
        }

        public void WriteXls(XlsFile xlsFile, AlfaDataSet aDataSet)
        {
            WriteXls(xlsFile, aDataSet, (AlfaPOLegend)null);
        }

        public void WriteXls(XlsFile xlsFile, AlfaDataSet aDataSet, bool objIdEnabled)
        {
            WriteXls(xlsFile, aDataSet, null, objIdEnabled);
        }

        public void WriteXls(XlsFile xls1, AlfaDataSet aDataSet, AlfaPOLegend aLegend)
        {
            WriteXls(xls1, aDataSet, aLegend, false);
        }

        public void WriteXls(XlsFile xls1, AlfaDataSet aDataSet, AlfaPOLegend aLegend, bool objIdEnabled)
        {
            WriteXls(xls1, aDataSet, aLegend, objIdEnabled, null);
        }

        /// <summary>
        /// StartDocument and EndDocument work on the field workbook, while the table and summary
        /// are written into xls1. For the sheets set up by StartDocument to be the ones filled,
        /// xls1 has to be the same object as _xls.
        /// </summary>
        public void WriteXls(XlsFile xls1, AlfaDataSet aDataSet, AlfaPOLegend aLegend, bool objIdEnabled, AlfaViewSummary aViewSummary)
        {
            // A summary sheet is added only when a summary with content is passed.
            var lExportSummarySheet = (aViewSummary != null && !aViewSummary.IsEmpty);
            var summarySheetNumber = 2;
            // With ids enabled, two sheets are created and the summary becomes sheet 3; otherwise
            // one sheet is created and the summary is sheet 2.
            if (objIdEnabled)
            {
                StartDocument(2, lExportSummarySheet);
                summarySheetNumber = 3;
            }
            else
            {
                StartDocument(1, lExportSummarySheet);
            }

            WriteTable(xls1, aDataSet, aLegend, objIdEnabled);

            if (lExportSummarySheet && aViewSummary!=null)
            {
                ExportViewSummary(xls1, summarySheetNumber, aViewSummary);
            }

            if (objIdEnabled)
            {
                EndDocument(2);
            }
            else
            {
                EndDocument();
            }
        }

        /// <summary>
        /// Runs the same sequence on _xls, with no view summary and no save; the caller saves
        /// through SaveDocument.
        /// </summary>
        public void WriteXls(AlfaDataSet aDataSet, AlfaPOLegend aLegend, bool objIdEnabled)
        {
            if (objIdEnabled)
            {
                StartDocument(2);
            }
            else
            {
                StartDocument();
            }
            
            WriteTable(_xls, aDataSet, aLegend, objIdEnabled);

            if (objIdEnabled)
            {
                EndDocument(2);
            }
            else
            {
                EndDocument();
            }
        }

        /// <summary>
        /// Takes rows from DataTableRowProvider instead of the data set's own rows: each row is
        /// placed alone into ds.Rows and written below the previous one. As in WriteXls, the
        /// workbook is saved in the finally block and _errors is thrown after the save.
        /// </summary>
        public void WriteDataTable(string aFileName, AlfaDataSet ds, AlfaPOLegend aLegend, AlfaViewSummary aViewSummary)
        {
            try
            {
                this.DataSet = ds;
                var lExportSummarySheet = (aViewSummary != null && !aViewSummary.IsEmpty);
                var summarySheetNumber = 2;

                StartDocument(1, lExportSummarySheet);
                var firstColumn = 0;
                var format = (TFlxFormat)DefaultFormat.Clone();
                
                // Column widths start from the widths stored in the data set info, and
                // CreateXlsRowValues raises them as wider text is met.
                var ColWidths = new int[ds.Info.Columns.Count];
                for (int index = 0; index < ColWidths.Length; index++)
                    ColWidths[index] = ds.Info.Columns[index].Width;
                // The loop has no upper bound and ends only when the provider returns null; a
                // provider that never returns null keeps the export running.
                for (var iRow = 0; ; iRow++)
                {
                    AlfaDataSetRow row = this.DataTableRowProvider(iRow);
                    if (row == null)
                        break;
                    // After the replacement ds holds just the current row, which is why index 0 is
                    // passed to CreateXlsRowValues for every row. Sum-row checks and striping
                    // therefore look at row 0 each time.
                    ds.Rows.Clear();
                    ds.Rows.Add(row);
                    CurRow = _xls.RowCount + 1;
                    // Row numbers count from 1 (iRow 0 writes 1) and go in the first column with
                    // number format '0'; the values then start one column further to the right.
                    if (ds.Info.ShowRowNumbers)
                    {
                        var num = iRow + 1;
                        var lFormat = (TFlxFormat)this.DefaultFormat.Clone();
                        lFormat.Format = "0";
                        int index = this.FormatsHash.GetOrCreateFormatIndex(ref this._xls, lFormat);
                        this._xls.SetCellValue(this.CurRow, firstColumn + 1, (object)num, index);
                        this.SetFormat(this.CurRow, firstColumn + 1, true, false, TFlxFontStyles.None);
                    }
                    // objIdEnabled is false here, so no id column is written, and the columns come
                    // straight from ds.Info.Columns.
                    CreateXlsRowValues(ref _xls, false, ds.Info.ShowRowNumbers ? firstColumn + 1 : firstColumn, ref ColWidths, ref format, ds.Info.Columns, row, ds, 0, false);
                }

                // The legend image is anchored five rows below the last data row, in the first
                // column, at its own pixel size. The graphics handle and the image are disposed of
                // after AddImage.
                if (aLegend != null)
                {
                    Graphics refgfx = null;
                    Image legImg = null;
                    try
                    {
                        refgfx = Graphics.FromHwnd(IntPtr.Zero);
                        legImg = aLegend.GetImage(refgfx, _ms);
                        _xls.AddImage(legImg, new TImageProperties(new TClientAnchor(TFlxAnchorType.MoveAndResize, CurRow + 5, 5, firstColumn + 1, 5, legImg.Height, legImg.Width, _xls), string.Empty));
                    }
                    finally
                    {
                        refgfx?.Dispose();
                        legImg?.Dispose();
                    }

                }

                // The summary goes to sheet 2, the one extra sheet StartDocument creates for it in
                // this method.
                if (lExportSummarySheet && aViewSummary != null)
                {
                    ExportViewSummary(_xls, summarySheetNumber, aViewSummary);
                }

                EndDocument();

            }
            finally
            {
                if (_xls != null)
                {
                    _xls.Save(aFileName);
                    if (!string.IsNullOrEmpty(_errors))
                    {
                        throw new PrideRenException(_errors);
                    }
                }
            }
        }

        /// <summary>
        /// Activates the summary sheet, renames it to the translated 'Filter Summary' and writes a
        /// Caption/Value heading row below the sheet's last used row, followed by one row per
        /// summary item.
        /// </summary>
        private void ExportViewSummary(XlsFile xls1, int aSheetNumber, AlfaViewSummary aViewSummary)
        {
            xls1.ActiveSheet = aSheetNumber;
            xls1.SheetName = Tr.Translate(@"Filter Summary");
            var summJsonArr = aViewSummary.GetAllItems();

            var row = xls1.RowCount;
            xls1.SetCellValue(row + 1, 1, Tr.Translate(@"Caption"));
            xls1.SetCellValue(row + 1, 2, Tr.Translate(@"Value"));

            for (int i = 0; i < summJsonArr.Count; i++)
            {
                AlfaViewSummaryItem item = summJsonArr[i];
                // Items are placed after the heading. On an empty sheet (RowCount 0) the heading
                // is row 1 and item i goes to row i + 2, so the first item lands in row 2.
                int inext = i + 1 + row + 1;

                // Non-empty items are written as one caption across two merged cells. Items whose
                // caption is "&nbsp" show their value merged instead.
                if (!item.IsEmpty)
                {
                    xls1.MergeCells(inext, 1, inext, 2);
                    xls1.SetCellValue(inext, 1, Tr.TranslateMM(item.Caption));
                }
                else if (item.Caption != @"&nbsp")
                {
                    xls1.SetCellValue(inext, 1, Tr.TranslateMM(item.Caption));
                    xls1.SetCellValue(inext, 2, item.Value);
                }
                else
                {
                    xls1.MergeCells(inext, 1, inext, 2);
                    xls1.SetCellValue(inext, 1, item.Value);
                }
            }
        }

        public void WriteTable(XlsFile xls1, AlfaDataSet ds)
        {
            WriteTable(xls1, ds, (AlfaPOLegend)null);
        }
        public void WriteTable(AlfaDataSet ds)
        {
            WriteTable(_xls, ds, (AlfaPOLegend)null);
        }

        public void WriteTable(XlsFile xls1, AlfaDataSet ds, bool objIdEnabled)
        {
            WriteTable(xls1, ds, null, objIdEnabled);
        }

        public void WriteTable(AlfaDataSet ds, bool objIdEnabled)
        {
            WriteTable(_xls, ds, null, objIdEnabled);
        }

        public void WriteTable(XlsFile xls1, AlfaDataSet ds, AlfaPOLegend legend)
        {
            WriteTable(xls1, ds, legend, false);
        }

        public void WriteTable(AlfaDataSet ds, AlfaPOLegend legend)
        {
            WriteTable(_xls, ds, legend, false);
        }

        /// <summary>
        /// Writes the header rows, then the data rows, then the optional data quality lines and
        /// legend into xls1, starting below its last used row. Only level-0 rows are collected
        /// here; with grouping on, deeper rows are reached through their parents.
        /// </summary>
        public void WriteTable(XlsFile xls1, AlfaDataSet ds, AlfaPOLegend legend, bool objIdEnabled)
        {
            var rows = new AlfaDataSetRowArray();
            for (var i = 0; i < ds.Count; i++)
            {
                if (ds[i].Level == 0)
                {
                    rows.Add(ds[i]);
                }
            }
            DataSet = ds;
            var firstColumn = 0;
            if (objIdEnabled)
            {
                firstColumn = 1;
            }
            var format = (TFlxFormat)DefaultFormat.Clone();

            // An empty column list, or info with no end columns, ends the call with nothing
            // written. A data set whose Info is null gets past this test and throws just below.
            if (DataSet.Columns.Count == 0 || (DataSet.Info != null && ds.Info.GetEndColumns().Count == 0))
            {
                return;
            }
            var lInfo = DataSet.Info;
            if (lInfo == null)
            {
                throw new PrideRenException(Tr.Translate("An error occurred with the generation of the Excel file because the AlfaDataSetInfo was not set."));
            }
            // The number column setting is taken from the data set on every call, overriding the
            // NumberColumns property.
            _bNumberColumn = lInfo.ShowRowNumbers;

            CurRow = xls1.RowCount + 1;

            if (_bNumberColumn)
            {
                // The 'Nr.' caption sits before the data columns: in column 2 when the id column
                // is enabled, and in column 1 otherwise.
                xls1.SetCellValue(CurRow, firstColumn + 1, "Nr.");
                SetFormat(CurRow, firstColumn + 1, true, false);
            }
            // Headers start at CurRow and can take several rows for nested column groups. The
            // offsets for the id and number columns are added inside CreateColumnHeaders.
            CreateColumnHeaders(xls1, 0, lInfo.Columns, CurRow, 0, 0, objIdEnabled);

            // After the headers, RowCount is the last header row, so the auto filter covers that
            // row from column 1 to its last used cell.
            var bottomRow = xls1.RowCount;
            xls1.SetAutoFilter(bottomRow, 1, xls1.ColCountInRow(bottomRow));
            // Must run before CreateXlsRows moves CurRow, because CreateDataValidations searches
            // for captions on CurRow, which still points at the first header row.
            if (DataValidation)
                this.CreateDataValidations(ref xls1, lInfo.Columns);
            //Init the dictionary with all the DataQuality levels available from the according Business Enumeration
            if (DataQualityCount.Count == 0 && IsDataQualityView)
            {
                // Seeds one zero count per item of the severity enumeration, but only while the
                // dictionary is still empty. Counts passed in through DataQualityCount are
                // therefore kept and added to.
                for (var i = 0; i< _ms.EnumManager.FindEnum(DataQualityRuleSeverity).Items.Count; i++)
                {
                    DataQualityCount.Add(_ms.EnumManager.FindEnum(DataQualityRuleSeverity).Items[i].TranslatedValue, 0);
                }
            }               
            // format is passed by reference and comes back holding the format of the last cell
            // written.
            CreateXlsRows(ref xls1, DataSet, rows, objIdEnabled, firstColumn, ref format, _bNumberColumn);
            var rowsAfterCount = 0;
            // For each severity that has rows, a translated sentence built from Caption, the
            // severity and its count goes five rows below the last data row, one row per severity,
            // merged over two columns. For example, counts of 3 and 1 give two lines, on CurRow +
            // 5 and CurRow + 6.
            foreach (var item in DataQualityCount)
            {
                if (item.Value>0)
                {
                    var str = string.Format(Tr.Translate(AlfaUIControlTexts.DataQualityCaptionNumberOfObjects.GetDescription()),
                        Caption, item.Key, item.Value);

                    format = (TFlxFormat)DefaultFormat.Clone();
                    format.VAlignment = TVFlxAlignment.top;
                    format.HAlignment = THFlxAlignment.left;
                    format.Hidden = false;
                    format.Locked = true;

                    xls1.SetCellValue(CurRow + 5 + rowsAfterCount, firstColumn + 1, str, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                    xls1.MergeCells(CurRow + 5 + rowsAfterCount, firstColumn + 1, CurRow + 5 + rowsAfterCount, firstColumn + 2);
                    rowsAfterCount++;
                }
            }

            // Width 0 collapses column 1, which holds the row references written when ids are
            // enabled.
            if (objIdEnabled)
            {
                xls1.SetColWidth(1, 0);
            }
            // The legend is anchored five rows below the last data row in the first table column,
            // at the image's own pixel size; the graphics handle and the image are disposed of
            // afterwards.
            if (legend != null)
            {
                Graphics refgfx = null;
                Image legImg = null;
                try
                {
                    refgfx = Graphics.FromHwnd(IntPtr.Zero);
                    legImg = legend.GetImage(refgfx, _ms);
                    xls1.AddImage(legImg, new TImageProperties(new TClientAnchor(TFlxAnchorType.MoveAndResize, CurRow + 5, 5, firstColumn + 1, 5, legImg.Height, legImg.Width, xls1), string.Empty));
                }
                finally
                {
                    refgfx?.Dispose();
                    legImg?.Dispose();
                }
            }
        }

        /// <summary>
        /// For each column with a value range, builds a list validation from the range's first
        /// column. It applies from the row under that column's caption down to the last row of an
        /// xlsx sheet.
        /// </summary>
        private void CreateDataValidations(ref XlsFile xlsFile, AlfaDataSetColInfoArray cols)
        {
            foreach (var colInfo in cols)
            {
                if (colInfo.Range != null && colInfo.Range.Count != 0)
                {
                    // The range values are joined with commas and used as an inline list formula;
                    // for example, the values A, B and C give ="A,B,C".
                    var sFormula = colInfo.Range.GetColumnStrArray(0, false).ToCommaString();
                    // The caption is searched in the header row on CurRow, so CurRow must still be
                    // the header row here.
                    var sColNameCell = xlsFile.Find(colInfo.ShowName, new TXlsCellRange(CurRow, 1, CurRow, xlsFile.ColCount), null, false, true, false, false).CellRef;
                    // The found cell reference is split at its first digit into column letters and
                    // row number; for example, 'AB3' gives 'AB' and 3, so the validated range
                    // starts at AB4.
                    var iFirstIntIndex = sColNameCell.IndexOfAny("0123456789".ToCharArray());
                    var sColumnLetter = sColNameCell.Substring(0, iFirstIntIndex);
                    var iRow = Int32.Parse(sColNameCell.Substring(iFirstIntIndex));
                    var sHeaderCell = sColumnLetter + (iRow + 1).ToString();
                    var dataValidation = new TDataValidationInfo(TDataValidationDataType.List, TDataValidationConditionType.Between,
         "=\"" + sFormula + "\"", null, false, true, true, true, "Error!", "Error occurred!", false, "Value needed!", "", TDataValidationIcon.Information);
                    // 1048576 is the last row of an xlsx worksheet, so the validation reaches the
                    // bottom of the sheet.
                    xlsFile.AddDataValidation(new TXlsCellRange(sHeaderCell + ":" + sColumnLetter + "1048576"), dataValidation);
                }
            }
        }

        /// <summary>
        /// Writes each passed row, starting at the next free row, then sets the widths of the
        /// written columns to the widest values met. Only visible end columns are written;
        /// invisible ones are removed from the list first.
        /// </summary>
        private void CreateXlsRows(ref XlsFile xls1, AlfaDataSet ds, AlfaDataSetRowArray rows, bool objIdEnabled, int firstColumn, ref TFlxFormat format, bool numberColumn)
        {
            var cols = ds.Info.GetEndColumns();
            // Walks backwards so that RemoveAt does not shift entries that have not been checked
            // yet.
            for (int i = cols.Count - 1; i >= 0; i--)
            {
                if (!cols[i].IsVisible)
                {
                    cols.RemoveAt(i);
                }
            }
            if (cols.Count == 0)
            {
                return;
            }
            // With a number column, the first data column moves right by one. The number is
            // written at the new firstColumn, which is 1-based, and the values start at
            // firstColumn + 1.
            if (numberColumn)
            {
                firstColumn++;
            }
            // Widths start at 0 and only grow, so each column ends up as wide as its widest
            // measured cell.
            var colWidths = new int[cols.Count];
            for (int i = 0; i < cols.Count; i++)
            {
                colWidths[i] = 0;
            }
            for (int i = 0; i < rows.Count; i++)
            {
                var dsRow = rows[i];
                // A sum row gets its row number in bold.
                var isSum = ds.IsSumRow(i);
                CurRow = xls1.RowCount + 1;
                if (numberColumn)
                {
                    var rowCount = i + 1;
                    var lFormat = (TFlxFormat)DefaultFormat.Clone();
                    lFormat.Format = "0";
                    // The row number is i + 1, so the first row is numbered 1, written with number
                    // format '0'.
                    xls1.SetCellValue(CurRow, firstColumn, rowCount, FormatsHash.GetOrCreateFormatIndex(ref xls1, lFormat));
                    SetFormat(CurRow, firstColumn, true, false, isSum ? TFlxFontStyles.Bold : TFlxFontStyles.None);
                }

                // Grouped writing recurses into child rows and sets outline levels, and summary
                // rows are set to sit above their detail rows.
                if (_useGroupping)
                {
                    CreateXlsGroupedRows(ref xls1, objIdEnabled, firstColumn, ref colWidths, ref format, cols, dsRow, ds, i);
                    xls1.OutlineSummaryRowsBelowDetail = false;
                }
                else
                {
                    CreateXlsRowValues(ref xls1, objIdEnabled, firstColumn, ref colWidths, ref format, cols, dsRow, ds, i, false);
                }
                
                // In data quality view, the row's value in the quality column, as text, is counted
                // when it matches a seeded severity. A null value becomes an empty string, and
                // values with no matching key are ignored.
                if (IsDataQualityView && dsRow[ds.GetColIndex(DataQualityString)] != null)
                {
                    var item = (dsRow[ds.GetColIndex(DataQualityString)].Datum != null) ? dsRow[ds.GetColIndex(DataQualityString)].Datum.ToString() : "";
                    if (DataQualityCount.ContainsKey(item))
                    {
                        var Count = DataQualityCount[item] + 1;
                        DataQualityCount[item] = Count;
                    }
                }
            }

            // Column numbers are 1-based and offset by firstColumn, matching where
            // CreateXlsRowValues put the values.
            for (int i = 0; i < cols.Count; i++)
            {
                xls1.SetColWidth(firstColumn + i + 1, colWidths[i]);
            }
        }

        /// <summary>
        /// Writes one row and then, depth first, all of its child rows, each on the next free row
        /// with its Level as the outline level. Rows deeper than level 7, the Excel outline limit,
        /// are skipped together with their children and leave a message in _errors.
        /// </summary>
        private void CreateXlsGroupedRows(ref XlsFile xls1, bool objIdEnabled, int firstColumn, ref int[] colWidths, ref TFlxFormat format, AlfaDataSetColInfoArray cols, AlfaDataSetRow dsRow, AlfaDataSet ds, int iRow)
        {
            if (dsRow.Level <= 7)
            {
                CreateXlsRowValues(ref xls1, objIdEnabled, firstColumn, ref colWidths, ref format, cols, dsRow, ds, iRow, true);

                // The outline level equals the row's Level, so children at level 1 fold under
                // their level-0 parent.
                xls1.SetRowOutlineLevel(CurRow, dsRow.Level);
                if (dsRow.HasChildren)
                {
                    if (dsRow.Rows != null)
                    {
                        for (var i = 0; i < dsRow.Rows.Count; i++)
                        {
                            var dsSubRow = dsRow.Rows[i];
                            CurRow = xls1.RowCount + 1;
                            // Children get iRow + i as their row index, which drives the cell info
                            // lookup and the alternating background; for example, the third child
                            // (i = 2) of row 4 is formatted as row 6.
                            CreateXlsGroupedRows(ref xls1, objIdEnabled, firstColumn, ref colWidths, ref format, cols, dsSubRow, ds, iRow + i);
                        }
                        return;
                    }
                }
            }
            else
            {
                // Only the message is stored, and the remaining rows are still written.
                _errors = Tr.Translate("Only rows with 7 or less grouping levels were exported to the MS Excel file.");
            }
        }

        /// <summary>
        /// Loads an icon by name through the model source's icon manager and returns it as a new
        /// Bitmap. It returns null when no icon is found or when loading throws before the bitmap
        /// exists.
        /// </summary>
        private static Bitmap GetIcon(AlfaModelSource aMs, AlfaDataSetColSubType subType, string anIconName)
        {
            // Only the first matching prefix is removed, compared case-insensitively at the start:
            // 'small:Save' becomes 'Save', while 'Icon:Small:Save' becomes 'Small:Save'.
            var prefixes = new AlfaStrArray("Icon:,Small:,Large:,Free:", ',');
            for (var i = 0; i < prefixes.Count; i++)
            {
                var pref = prefixes[i];
                // if the icons sets the prefix (Icon: , Small: or Large:) remove it
                if (anIconName.IndexOf(pref, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    anIconName = anIconName.Substring(pref.Length);
                    break;
                }
            }

            Bitmap img = null;

            var icon = aMs.IconManager.GetIcon(anIconName, aMs.IconManager.GetIconType(anIconName));
            if (icon == null)
            {
                return img;
            }

            try
            {
                // Raster icons are copied into a new Bitmap; icons that only have an SVG buffer
                // are converted through Aspose.Svg.
                if (icon.Image != null)
                {
                    img = new Bitmap(icon.Image);
                }
                else
                {
                    ActivateLicense();
                    // The SVG is converted to a GIF sized 16x16 with FitContent, written under the
                    // temporary path with the icon's name and a .bmp extension, and then loaded
                    // from that file.
                    var filePath = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, icon.Name + @".bmp");
                    using (var doc = new SVGDocument(new MemoryStream(icon.ImageBuffer, false), @"."))
                    {
                        var op = new ImageSaveOptions(ImageFormat.Gif);
                        //Test set the size in order to avoid images very large and distorsioned for diferent sizings of the icon
                        op.PageSetup.AnyPage.Size = new Aspose.Svg.Drawing.Size(16, 16);
                        op.PageSetup.Sizing = SizingType.FitContent;
                        Converter.ConvertSVG(doc, op, filePath);
                    }
                    img = new Bitmap(filePath);
                    //Set the color of the pixel in the bottom left corner to become transparent for the .svg converted ones
                    var c = img.GetPixel(0, img.Height - 1);
                    img.MakeTransparent(c);
                }
            }
            catch (Exception lEx)
            {
                // The exception is caught here and the method returns img as it stands: null
                // unless the bitmap was created before the failure.
                var str = lEx.Message;
            }
            return img;
        }

        /// <summary>
        /// Writes the cells of one data row on CurRow, one cell per entry in cols at column
        /// firstColumn + j + 1, and updates colWidths with the measured text widths. Each value
        /// type has its own branch for number format, alignment, wrapping and images, while the
        /// cell info supplies colors, fonts, pictures and spans. The row height is auto-fitted at
        /// the end.
        /// </summary>
        private void CreateXlsRowValues(ref XlsFile xls1, bool objIdEnabled, int firstColumn, ref int[] colWidths, ref TFlxFormat format, AlfaDataSetColInfoArray cols, AlfaDataSetRow dsRow, AlfaDataSet ds, int iRow, bool subrow)
        {
            var rowInfo = dsRow.RowInfo;
            var isSum = ds.IsSumRow(iRow);
            for (var j = 0; j < cols.Count; j++)
            {
                var colInfo = cols[j];
                // The column's ColIndex selects the value in the row, while j only decides the
                // sheet column.
                var value = dsRow[colInfo.ColIndex];
                // When ids are enabled, the row's Reference is written as text into column 1 with
                // a locked, hidden format, bold on sum rows.
                if (objIdEnabled)
                {
                    format = (TFlxFormat)DefaultFormat.Clone();
                    format.Format = "@";
                    format.Locked = true;
                    format.Hidden = true;
                    if (isSum)
                    {
                        format.Font.Style = format.Font.Style | TFlxFontStyles.Bold;
                    }
                    // The object reference is written as text into column 1, which holds
                    // the locked, hidden id column.
                    xls1.SetCellValue(CurRow, 1, dsRow.Reference.ToString(), FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                }
                var iconStr = string.Empty;
                // Sub-rows build their cell info from the row itself through
                // GetExtendedCellInfoEx; top-level rows ask the data set for it by row and column
                // index.
                var cellInfo = subrow ? GetExtendedCellInfoEx(ds, colInfo, dsRow, iRow, j) : ds.GetExtendedCellInfo(iRow, j);
                if (iconStr != string.Empty)
                {
                    this._iconUrls.Adjoin(iconStr);
                    continue;
                }
                // Undefined values go to the final else branch, which writes an empty string with
                // the cell's colors and borders.
                if (value.Defined())
                {
                    switch (value.Type)
                    {
                        case AlfaValueType.Date:
                            format = GetCellFormat(xls1, cellInfo, rowInfo, colInfo, iRow);
                            // A column ValueFormat takes precedence; otherwise the regional date
                            // format is used. Date, DateTime and Time differ only in this
                            // fallback.
                            format.Format = !String.IsNullOrEmpty(colInfo?.ValueFormat) ? colInfo.ValueFormat : TFlxNumberFormat.RegionalDateString;
                            format.VAlignment = TVFlxAlignment.top;
                            format.Hidden = false;
                            format.Locked = true;
                            xls1.SetCellValue(CurRow, firstColumn + j + 1, value.Datum, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                            break;
                        case AlfaValueType.DateTime:
                            format = GetCellFormat(xls1, cellInfo, rowInfo, colInfo, iRow);
                            format.Format = !String.IsNullOrEmpty(colInfo?.ValueFormat) ? colInfo.ValueFormat : TFlxNumberFormat.RegionalDateTimeString;
                            format.VAlignment = TVFlxAlignment.top;
                            format.Hidden = false;
                            format.Locked = true;
                            xls1.SetCellValue(CurRow, firstColumn + j + 1, value.Datum, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                            break;
                        case AlfaValueType.Time:
                            format = GetCellFormat(xls1, cellInfo, rowInfo, colInfo, iRow);
                            // A time value without a column format gets "hh:mm:ss".
                            format.Format = !String.IsNullOrEmpty(colInfo?.ValueFormat) ? colInfo.ValueFormat : "hh:mm:ss";
                            format.VAlignment = TVFlxAlignment.top;
                            format.Hidden = false;
                            format.Locked = true;
                            xls1.SetCellValue(CurRow, firstColumn + j + 1, value.Datum, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                            break;
                        case AlfaValueType.String:
                        case AlfaValueType.Text:
                        case AlfaValueType.Url:
                        case AlfaValueType.Unknown:
                        case AlfaValueType.RichText:
                            format = GetCellFormat(xls1, cellInfo, rowInfo, colInfo, iRow);
                            format.Format = "";
                            format.VAlignment = TVFlxAlignment.top;

                            // CRLF is turned into LF so that each break shows as one line break in
                            // Excel, and WrapText is switched on whenever a line break remains.
                            var strValue = (value.ToTranslatedString()).Replace("\r\n", "\n");
                            var testStr = strValue;
                            // 'Icon:' anywhere in the text turns the cell into an image only, with
                            // no text value written.
                            if (testStr.Contains(@"Icon:"))
                            {
                                // You can display the Static Icon of the UIControl on Excel only. There is no Dynamic Icon feature on Excel list
                                InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, cellInfo, testStr);
                            }
                            else if (cellInfo != null && cellInfo.Data != String.Empty)
                            {
                                // The cell info data is used as the image name. Picture cells get
                                // only the image; font-type cells, and cells whose Tag is an
                                // IndicatorType, get the image plus the right-aligned text.
                                testStr = cellInfo.Data.Replace("\r\n", "\n");
                                if (cellInfo.SubType == AlfaDataSetColSubType.Picture)
                                {
                                    InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, cellInfo, testStr);
                                }
                                else if (cellInfo.SubType == AlfaDataSetColSubType.ListFont || cellInfo.SubType == AlfaDataSetColSubType.GridFont || cellInfo.SubType == AlfaDataSetColSubType.ListFontDecode || cellInfo.SubType == AlfaDataSetColSubType.GridFontDecode || cellInfo.Tag is IndicatorType)
                                {
                                    InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, cellInfo, testStr);
                                    format.HAlignment = THFlxAlignment.right;
                                    if (strValue.Contains("\n"))
                                    {
                                        format.WrapText = true;
                                    }
                                    format.Hidden = false;
                                    format.Locked = true;
                                    xls1.SetCellValue(CurRow, firstColumn + j + 1, strValue, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    // A blank value still gets the format applied, so fill and
                                    // borders show on the empty cell.
                                    if (String.IsNullOrWhiteSpace(value.ToString()))
                                    {
                                        xls1.SetCellFormat(CurRow, firstColumn + j + 1, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    }
                                }
                            }
                            // Value is actually hyperlink
                            else if (Uri.IsWellFormedUriString(testStr, UriKind.Absolute) || value.Type == AlfaValueType.Url)
                            {
                                // For a Url value, the display name and the link come from the
                                // value; for a plain string that parses as an absolute URI, both
                                // are that string.
                                var name = testStr;
                                var uri = testStr;
                                if (value.Type == AlfaValueType.Url)
                                {
                                    var urlValue = (AlfaUrlValue) value;
                                    name = urlValue.Datum.Name.Replace("\r\n", "\n");
                                    uri = urlValue.Datum.Link;
                                }
                                
                                if (name.Contains("\n"))
                                {
                                    format.WrapText = true;
                                }
                                format.Hidden = false;
                                format.Locked = true;
                                format.Font.Color = TExcelColor.FromArgb(Color.Blue.ToArgb());
                                // The text is written first. When the link parses as an absolute
                                // URI, the cell text is replaced by the name, or by the link when
                                // the name is empty, and a hyperlink to the parsed URI's
                                // AbsoluteUri is added.
                                var valid = Uri.TryCreate(uri, UriKind.Absolute, out var uriResult);
                                xls1.SetCellValue(CurRow, firstColumn + j + 1, testStr, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                if (valid)
                                {
                                    xls1.SetCellValue(CurRow, firstColumn + j + 1, name.IsEmptyOrNull() ? uri : name, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    xls1.AddHyperLink(new TXlsCellRange(CurRow, firstColumn + j + 1, CurRow, firstColumn + j + 1), new THyperLink(THyperLinkType.URL, uriResult.AbsoluteUri, name, string.Empty, string.Empty));
                                }
                            }
                            else
                            {
                                if (testStr.Contains("\n"))
                                {
                                    format.WrapText = true;
                                }
                                // Text that starts with =, @, + or - gets a leading apostrophe
                                // before it is written.
                                testStr = SanitizeString(testStr);
                                format.Hidden = false;
                                format.Locked = true;
                                xls1.SetCellValue(CurRow, firstColumn + j + 1, testStr, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                            }
                            // Blank text still gets the format, so fill and borders appear on the
                            // empty cell.
                            if (String.IsNullOrWhiteSpace(testStr))
                            {
                                xls1.SetCellFormat(CurRow, firstColumn + j + 1, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                            }
                            break;
                        case AlfaValueType.Real:
                            format = GetCellFormat(xls1, cellInfo, rowInfo, colInfo, iRow);
                            // Reals are shown with two decimals and thousands separators.
                            format.Format = "#,##0.00";
                            format.VAlignment = TVFlxAlignment.top;
                            var realVal = ((AlfaRealValue)value).Datum;
                            // Formatting with N2 and parsing back rounds the stored number to two
                            // decimals: 1234.567 becomes '1,234.57' and then 1234.57. Both steps
                            // use the current culture.
                            var strVal = realVal.ToString("N2");

                            if (cellInfo != null && cellInfo.Data != string.Empty)
                            {
                                var testStrR = cellInfo.Data.Replace("\r\n", "\n");
                                if (cellInfo.SubType == AlfaDataSetColSubType.Picture)
                                {
                                    InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, cellInfo, testStrR);
                                }
                                else if (cellInfo.SubType == AlfaDataSetColSubType.ListFont || cellInfo.SubType == AlfaDataSetColSubType.GridFont || cellInfo.SubType == AlfaDataSetColSubType.ListFontDecode || cellInfo.SubType == AlfaDataSetColSubType.GridFontDecode)
                                {
                                    InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, cellInfo, testStrR);
                                    format.HAlignment = THFlxAlignment.right;
                                    var valNum = Convert.ToDouble(strVal);
                                    format.Hidden = false;
                                    format.Locked = true;
                                    xls1.SetCellValue(CurRow, firstColumn + j + 1, valNum, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    if (String.IsNullOrWhiteSpace(value.ToString()))
                                    {
                                        xls1.SetCellFormat(CurRow, firstColumn + j + 1, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    }
                                }
                            }
                            else
                            {
                                // Without cell info data, the rounded number is written with the
                                // format above.
                                var val = Convert.ToDouble(strVal);
                                format.Hidden = false;
                                format.Locked = true;
                                xls1.SetCellValue(CurRow, firstColumn + j + 1, val, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                            }
                            break;
                        case AlfaValueType.Boolean:
                            format = GetCellFormat(xls1, cellInfo, rowInfo, colInfo, iRow);
                            format.Format = "";
                            format.HAlignment = THFlxAlignment.center;
                            // Boolean cells are centered; font-type cells switch to right
                            // alignment.
                            if (cellInfo != null && cellInfo.Data != String.Empty)
                            {
                                var testStrB = cellInfo.Data.Replace("\r\n", "\n");
                                if (cellInfo.SubType == AlfaDataSetColSubType.Picture)
                                {
                                    InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, cellInfo, testStrB);
                                }
                                else if (cellInfo.SubType == AlfaDataSetColSubType.ListFont || cellInfo.SubType == AlfaDataSetColSubType.GridFont || cellInfo.SubType == AlfaDataSetColSubType.ListFontDecode || cellInfo.SubType == AlfaDataSetColSubType.GridFontDecode)
                                {
                                    format.HAlignment = THFlxAlignment.right;
                                    InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, cellInfo, testStrB);
                                    var btestStrB = string.Empty;
                                    // The datum is cast to byte: any value above zero shows as
                                    // 'X', and zero leaves the cell text empty.
                                    if ((byte)value.Datum > 0)
                                    {
                                        btestStrB = "X";
                                    }
                                    format.Hidden = false;
                                    format.Locked = true;
                                    xls1.SetCellValue(CurRow, firstColumn + j + 1, btestStrB, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                }
                            }
                            else
                            {
                                var btestStrB = string.Empty;
                                if ((byte)value.Datum > 0)
                                {
                                    btestStrB = "X";
                                }
                                format.Hidden = false;
                                format.Locked = true;
                                xls1.SetCellValue(CurRow, firstColumn + j + 1, btestStrB, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                            }
                            break;
                        case AlfaValueType.Reference:
                            var strRef = "";
                            if (colInfo != null)
                            {
                                // The display text is looked up first in the cell's own range,
                                // then in the column's range. Each lookup finds the row that holds
                                // the referenced datum and takes that row's image, built with a
                                // space as separator.
                                var cellInf = dsRow.GetCellInfo(colInfo.ColIndex);
                                if (cellInf?.Range != null)
                                {
                                    var row1 = cellInf.Range.Rows.IndexOf(((AlfaRefValue) value).Datum);
                                    if (row1!=-1)
                                    {
                                        strRef = cellInf.Range.GetRefImage(row1, " ").Image;
                                    }
                                }
                                if (strRef == "" && (colInfo.Range!=null))
                                {
                                    var row1 = colInfo.Range.Rows.IndexOf(((AlfaRefValue)value).Datum);
                                    if (row1 != -1)
                                    {
                                        strRef = colInfo.Range.GetRefImage(row1, " ").Image;
                                    }
                                }
                            }
                            // When neither range gives any text, the datum's own string form is
                            // shown.
                            if (String.IsNullOrWhiteSpace(strRef))
                            {
                                strRef = value.Datum.ToString();
                            }
                            format = GetCellFormat(xls1, cellInfo, rowInfo, colInfo, iRow);
                            format.Format = "";
                            format.VAlignment = TVFlxAlignment.top;
                            strRef = strRef.Replace("\r\n", "\n");
                            if (strRef.Contains("\n"))
                            {
                                format.WrapText = true;
                            }
                            format.Hidden = false;
                            format.Locked = true;
                            xls1.SetCellValue(CurRow, firstColumn + j + 1, strRef, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                            break;
                        case AlfaValueType.Integer:
                            format = GetCellFormat(xls1, cellInfo, rowInfo, colInfo, iRow);
                            format.Format = "";
                            format.VAlignment = TVFlxAlignment.top;
                            var strInt = (value).ToString();
                            strInt = strInt.Replace("\r\n", "\n");
                            // int.MinValue marks a failed parse. In the branch without cell info
                            // data, a value that fails to parse (and an integer that is exactly
                            // int.MinValue) is written as text rather than as a number; parse
                            // failures are logged.
                            var intAsInt = int.MinValue;

                            try
                            {
                                intAsInt = int.Parse(strInt);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteError(LogSubjects.General, "Excel export integer conversion failed " + ex.Message, ex);
                            }
                            if (cellInfo != null && cellInfo.Data != String.Empty)
                            {
                                var testStrI = cellInfo.Data.Replace("\r\n", "\n");
                                if (cellInfo.SubType == AlfaDataSetColSubType.Picture)
                                {
                                    InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, cellInfo, testStrI);
                                }
                                else if (cellInfo.SubType == AlfaDataSetColSubType.ListFont || cellInfo.SubType == AlfaDataSetColSubType.GridFont || cellInfo.SubType == AlfaDataSetColSubType.ListFontDecode || cellInfo.SubType == AlfaDataSetColSubType.GridFontDecode)
                                {
                                    format.HAlignment = THFlxAlignment.right;
                                    InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, cellInfo, testStrI);

                                    if (strInt.Contains("\n"))
                                    {
                                        format.WrapText = true;
                                    }
                                    format.Hidden = false;
                                    format.Locked = true;
                                    //Value of the cell passed of type object in order to be released for the inner enum check
                                    object cellValue = ((string)(value).ToString()).Replace("\r\n", "\n");
                                    // For integer enum columns, the cell's range maps the value:
                                    // the row whose first column equals the value supplies its
                                    // second-column value as the one shown. Without a match, the
                                    // text of the value stays.
                                    if (colInfo.bIntEnumColumn)
                                    {
                                        var relatedRange = dsRow.Cells[colInfo.ColIndex].Range;
                                        if (relatedRange != null)
                                        {
                                            var correspondingValueRow = relatedRange.FindRowByValue(0, new AlfaStrValue((string)(cellValue)));
                                            if (correspondingValueRow != null)
                                            {
                                                cellValue = correspondingValueRow.Values[1]?.Datum;
                                            }
                                        }
                                    }
                                    xls1.SetCellValue(CurRow, firstColumn + j + 1, cellValue, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    if (String.IsNullOrWhiteSpace((value).ToString()))
                                    {
                                        xls1.SetCellFormat(CurRow, firstColumn + j + 1, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    }
                                }
                            }
                            else
                            {
                                if (strInt.Contains("\n"))
                                {
                                    format.WrapText = true;
                                }
                                format.Hidden = false;
                                format.Locked = true;
                                format.Format = "0";
                                // Parsed integers are stored as numbers with format '0'.
                                if (intAsInt != int.MinValue)
                                {
                                    xls1.SetCellValue(CurRow, firstColumn + j + 1, intAsInt, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                }
                                else
                                {
                                    xls1.SetCellValue(CurRow, firstColumn + j + 1, ((value).ToString()).Replace("\r\n", "\n"), FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                }
                                if (String.IsNullOrWhiteSpace((value).ToString()))
                                {
                                    xls1.SetCellFormat(CurRow, firstColumn + j + 1, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                }
                            }
                            break;
                        default:
                            // Other types are written as sanitized text. Font-type cells also get
                            // their image, placed after the text has been written.
                            format = GetCellFormat(xls1, cellInfo, rowInfo, colInfo, iRow);
                            format.Format = "";
                            format.VAlignment = TVFlxAlignment.top;
                            var defStr = (value).ToString();
                            defStr = defStr.Replace("\r\n", "\n");
                            if (cellInfo != null && cellInfo.Data != String.Empty)
                            {
                                if (cellInfo.SubType == AlfaDataSetColSubType.Picture)
                                {
                                    var testStrD = cellInfo.Data.Replace("\r\n", "\n");
                                    InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, cellInfo, testStrD);
                                }
                                else if (cellInfo.SubType == AlfaDataSetColSubType.ListFont || cellInfo.SubType == AlfaDataSetColSubType.GridFont || cellInfo.SubType == AlfaDataSetColSubType.ListFontDecode || cellInfo.SubType == AlfaDataSetColSubType.GridFontDecode)
                                {
                                    format.HAlignment = THFlxAlignment.right;
                                    if (defStr.Contains("\n"))
                                    {
                                        format.WrapText = true;
                                    }
                                    format.Hidden = false;
                                    format.Locked = true;
                                    xls1.SetCellValue(CurRow, firstColumn + j + 1, SanitizeString((value).ToString().Replace("\r\n", "\n")), FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    if (String.IsNullOrWhiteSpace((value).ToString()))
                                    {
                                        xls1.SetCellFormat(CurRow, firstColumn + j + 1, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    }
                                    var updatedImg = cellInfo.Data.Replace("\r\n", "\n");
                                    InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, cellInfo, SanitizeString(updatedImg));
                                }
                            }
                            else
                            {
                                if (defStr.Contains("\n"))
                                {
                                    format.WrapText = true;
                                }
                                format.Hidden = false;
                                format.Locked = true;
                                xls1.SetCellValue(CurRow, firstColumn + j + 1, SanitizeString((value).ToString().Replace("\r\n", "\n")), FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                if (String.IsNullOrWhiteSpace((value).ToString()))
                                {
                                    xls1.SetCellFormat(CurRow, firstColumn + j + 1, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // Undefined values still get the cell's colors, borders and lock, so the grid
                    // has no gaps.
                    format = GetCellFormat(xls1, cellInfo, rowInfo, colInfo, iRow);
                    format.Format = "";
                    format.VAlignment = TVFlxAlignment.top;
                    var strEmptyCell = string.Empty;
                    format.Hidden = false;
                    format.Locked = true;
                    xls1.SetCellValue(CurRow, firstColumn + j + 1, strEmptyCell, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                }
                

                // Spans become merges that start at the cell: ColSpan 3 at column 4 merges columns
                // 4 to 6, and RowSpan 2 on row 10 merges rows 10 and 11.
                if (cellInfo?.ColSpan > 1)
                {
                    xls1.MergeCells(CurRow, firstColumn + j + 1, CurRow, firstColumn + j + cellInfo.ColSpan);
                }
                if (cellInfo?.RowSpan > 1)
                {
                    xls1.MergeCells(CurRow, firstColumn + j + 1, CurRow + cellInfo.RowSpan - 1, firstColumn + j + 1);
                }
                
                // The width is measured on the raw value text in the cell's font. For example, a
                // measured width of 50 pixels gives 50 * 36 = 1800; the column's current width
                // wins if it is larger, and the result is capped at 20000.
                var txt = (value).ToString();
                var currentWidth = xls1.GetColWidth(firstColumn + j + 1);
                var textWidth = Convert.ToInt32(Math.Round(GetTextSize(format, txt).Width) * 36);
                var newWidth = (currentWidth > textWidth ? currentWidth : textWidth);
                if (newWidth > 20000)
                {
                    newWidth = 20000;
                }

                // colWidths keeps the largest width seen for each column across all rows;
                // CreateXlsRows applies it once every row has been written.
                if (colWidths[j] < newWidth)
                {
                    colWidths[j] = newWidth;
                }
            }

            // The row height is fitted after all cells are written, so wrapped text and fonts are
            // taken into account.
            if (IsXLS)
            {
                xls1.AutofitRow(CurRow, CurRow, true, false, 1, 0, -1, 1000);
            }
            else
            {
                xls1.AutofitRow(CurRow, true, 1);
            }
        }

        /// <summary>
        /// Returns null, empty and whitespace-only strings unchanged, and adds a leading apostrophe
        /// when the first character is =, @, + or -. For example, '-5' becomes "'-5", while 'a=b'
        /// stays as it is.
        /// </summary>
        private static string SanitizeString(string stringValue)
        {
            if (String.IsNullOrWhiteSpace(stringValue))
            {
                return stringValue;
            }
            switch (stringValue[0])
            {
                case '=':
                    stringValue = "'" + stringValue;
                    break;
                case '@':
                    stringValue = "'" + stringValue;
                    break;
                case '+':
                    stringValue = "'" + stringValue;
                    break;
                case '-':
                    stringValue = "'" + stringValue;
                    break;
            }

            return stringValue;
        }

        /// <summary>
        /// Loads the icon named by aImgString and anchors it at the top-left of the cell at CurRow,
        /// firstColumn + j + 1, scaled so its height matches the row height. The Bitmap and the
        /// FlexCel image wrapper are disposed of in the finally block.
        /// </summary>
        private void InsertImageIntoCell(XlsFile xls1, int firstColumn, int j, ref int[] colWidths, AlfaDataSetCellInfo aCellInfo, string aImgString)
        {
            Graphics refgfx = null;
            Image img = null;
            TUIImage xlsImg = null;
            try
            {
                refgfx = Graphics.FromHwnd(IntPtr.Zero);
                // A null cell info is treated as a picture.
                var sizedImg = (aCellInfo == null) ? GetIcon(_ms, AlfaDataSetColSubType.Picture, aImgString) : GetIcon(_ms, aCellInfo.SubType, aImgString);
                // When no icon is found, nothing is drawn and colWidths is left unchanged.
                if (sizedImg != null)
                {
                    /**
                     * Resizing the images based on the height of the row and in order to bring the image to fit
                     * inside the rowHeight
                     * This is done through scaleParm
                     */
                    int height = sizedImg.Height;
                    int width = sizedImg.Width;
                    // GetRowHeight is in twentieths of a point, and dividing by 15 gives pixels at
                    // 96 DPI. For example, a 255-unit row is 17 pixels, so a 16-pixel icon gets a
                    // scale of 17 / 16 = 1.0625 and is drawn 17 by 17.
                    var rowHeight = (int)(xls1.GetRowHeight(CurRow) / 15);
                    double scaleParm = ((double)rowHeight / (double)height);

                    // The column's width entry is set to the image width in pixels, replacing any
                    // text width measured earlier.
                    colWidths[j] = sizedImg.Width;
                    img = sizedImg;

                    var drawXResized = (int)Math.Round(height * scaleParm);
                    var drawYResized = (int)Math.Round(width * scaleParm);

                    // The anchor takes the height and then the width in pixels, both scaled, and
                    // the image neither moves nor resizes with the cells.
                    var tip = new TImageProperties(new TClientAnchor(TFlxAnchorType.DontMoveAndDontResize, CurRow, 0, firstColumn + j + 1, 0, drawXResized, drawYResized, xls1), String.Empty);
                    xlsImg = new TGdipUIImage(img, true);
                    xls1.AddImage(xlsImg, tip);
                }
            }
            finally
            {
                refgfx?.Dispose();
                img?.Dispose();
                xlsImg?.Dispose();
            }
        }

        /// <summary>
        /// Builds display information for a cell of a nested row. It starts from the row's own cell
        /// info, or one made from the column, then fills in fonts and colors from the row info, the
        /// column or the color scheme, in that order. iCol -1 skips the column lookup and starts
        /// from an empty cell info.
        /// </summary>
        private static AlfaDataSetCellInfo GetExtendedCellInfoEx(AlfaDataSet ds, AlfaDataSetColInfo aColInfo, AlfaDataSetRow dsRow, int iRow, int iCol)
        {
            var cellInfo = new AlfaDataSetCellInfo();
            if (iCol != -1)
            {
                if (aColInfo == null)
                    return cellInfo;
                // When the row has no cell info for the column, a new one is made from the
                // column's read-only flag, range, subtype and alignment.
                cellInfo = dsRow.GetCellInfo(aColInfo.ColIndex);
                if (cellInfo == null)
                {
                    cellInfo = new AlfaDataSetCellInfo
                    {
                        ReadOnly = aColInfo.ReadOnly,
                        Range = aColInfo.Range,
                        SubType = aColInfo.SubType,
                        Alignment = aColInfo.Alignment
                    };
                }
            }

            var rowInfo = dsRow.RowInfo;
            // When a row info with a font exists, its font replaces the column font that was
            // assigned just before.
            if (cellInfo.Font == null)
            {
                // When the cell info has no font yet, the column's font is set first and a row
                // font then replaces it.
                if (aColInfo != null)
                {
                    cellInfo.Font = aColInfo.TextFont;
                }
                if (rowInfo != null && rowInfo.Font != null)
                {
                    cellInfo.Font = rowInfo.Font;
                }
            }
            // Progress bar cells return before any color is filled in, keeping the colors they
            // already have.
            if (cellInfo.SubType == AlfaDataSetColSubType.ListProgressBar)
            {
                return cellInfo;
            }
            // Transparent means unset: a row color replaces it only when the row color itself is
            // set.
            if (cellInfo.FgColor == Color.Transparent && rowInfo != null)
            {
                if (rowInfo.FgColor != Color.Transparent)
                {
                    cellInfo.FgColor = rowInfo.FgColor;
                }
            }
            if (cellInfo.BgColor == Color.Transparent && rowInfo != null)
            {
                if (rowInfo.BgColor != Color.Transparent)
                {
                    cellInfo.BgColor = rowInfo.BgColor;
                }
            }

            // Colors that are still unset come from the column for header-style cells, and from
            // the scheme otherwise.
            if (cellInfo.FgColor == Color.Transparent)
            {
                if (cellInfo.DrawAsHeader)
                {
                    if (aColInfo != null)
                        cellInfo.FgColor = aColInfo.FgColor;
                }
                else
                {
                    cellInfo.FgColor = AlfaGuiScheme.CurrentScheme.DSForeColor;
                }
            }

            if (cellInfo.BgColor == Color.Transparent)
            {
                if (cellInfo.DrawAsHeader)
                {
                    if (aColInfo != null)
                        cellInfo.BgColor = aColInfo.BgColor;
                }
                else if (AlfaGuiScheme.CurrentScheme.DSBackColor1 != AlfaGuiScheme.CurrentScheme.DSBackAlterColor1)
                {
                    cellInfo.BgColor = AlfaGuiScheme.CurrentScheme.DSBackAlterColor1;
                    // Rows alternate only when the scheme's two backgrounds differ: even rows get
                    // the alternate color and odd rows the normal one. IEEERemainder(3, 2) is -1,
                    // which is non-zero, so row 3 gets DSBackColor1; row 4 gives 0 and keeps
                    // DSBackAlterColor1.
                    if (Math.IEEERemainder(iRow * 1.0, 2.0).CompareTo(0.0) != 0)
                    {
                        cellInfo.BgColor = AlfaGuiScheme.CurrentScheme.DSBackColor1;
                    }
                }
            }
            return cellInfo;
        }

        /// <summary>
        /// Writes aStr as text into column 1 of the next free row, in the given font. CRLF is
        /// turned into LF, and wrapping is switched on when a line break remains.
        /// </summary>
        public void WriteRow(string aStr, Font aFont)
        {
            CurRow = _xls.RowCount + 1;
            var format = (TFlxFormat)DefaultFormat.Clone();
            format.Format = "@";
            aStr = aStr.Replace("\r\n", "\n");
            if (aStr.Contains("\n"))
            {
                format.WrapText = true;
            }
            // Size20 is in twentieths of a point, and the point size is rounded to an integer
            // first: 10 points gives 200, and 10.5 points rounds to 10 before the multiplication.
            var font = new TFlxFont
            {
                Name = aFont.Name,
                Size20 = Convert.ToInt32(aFont.Size) * 20
            };
            // Only single styles are mapped; a combined style such as bold italic matches no case
            // and keeps the font's default style. Underline is set through the Underline property
            // rather than the style flags.
            switch (aFont.Style)
            {
                case FontStyle.Bold:
                    font.Style = TFlxFontStyles.Bold;
                    break;
                case FontStyle.Italic:
                    font.Style = TFlxFontStyles.Italic;
                    break;
                case FontStyle.Strikeout:
                    font.Style = TFlxFontStyles.StrikeOut;
                    break;
                case FontStyle.Regular:
                    font.Style = TFlxFontStyles.None;
                    break;
                case FontStyle.Underline:
                    font.Underline = TFlxUnderline.Single;
                    break;
            }
            format.Font = font;
            format.Hidden = false;
            format.Locked = true;
            _xls.SetCellValue(CurRow, 1, aStr, FormatsHash.GetOrCreateFormatIndex(ref _xls, format));
        }

        /// <summary>
        /// Returns the stored export CSS definition when it has content; otherwise it returns the
        /// solution's CSS resource wrapped in a style element. Any exception is logged at debug
        /// level, and whatever text was built so far is returned, possibly empty.
        /// </summary>
        public static string GetDataSetHeader(AlfaModelSource aMs)
        {
            var str = string.Empty;
            try
            {
                var commonResources = new QuanoLixResources();
                var htmlHeader = aMs.ViewManager.GetXmlObjectDef(@"DataSetExportCss");
                if (htmlHeader != null && htmlHeader.XmlDef != string.Empty)
                {
                    str += htmlHeader.XmlDef;
                }
                else
                {
                    str += "<style>\r\n";
                    str += commonResources.GetResourceAsText(AlfaRunTimeEnv.SolutionReportResourcePathCss);
                    str += "\r\n</style>\r\n";
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }
            return str;
        }

        /// <summary>
        /// Measures the cell's text in the format's font and converts it with the same factor of 36
        /// used for data columns. Rotated text is sized by its measured height instead of its
        /// width.
        /// </summary>
        private int GetColWidth(int row, int col, TFlxFormat format, XlsFile xlsFile)
        {
            var strCol = xlsFile.GetStringFromCell(row, col);
            if (format.Rotation != 0)
            {
                var height = GetTextSize(format, strCol).Height;
                return Convert.ToInt32(Math.Round(height) * 36);
            }
            var width = GetTextSize(format, strCol).Width;
            return Convert.ToInt32(Math.Round(width) * 36);
        }

        public void CreateColumnHeaders(XlsFile xlsFile, int level, AlfaDataSetColInfoArray cols, int row, int col2, int aMinWidth)
        {
            CreateColumnHeaders(xlsFile, level, cols, row, col2, aMinWidth, false);
        }

        /// <summary>
        /// Writes one header row for cols on the given row and recurses one row lower for each
        /// group that has children, so nested groups give stacked, merged captions. col2 is the
        /// last column used so far, counted without the id and number column offsets; those offsets
        /// are added through lFirstColumn.
        /// </summary>
        public void CreateColumnHeaders(XlsFile xlsFile, int level, AlfaDataSetColInfoArray cols, int row, int col2, int aMinWidth, bool objIdEnabled)
        {
            var lFirstColumn = 0;
            if (objIdEnabled)
            {
                lFirstColumn++;
            }
            if (_bNumberColumn)
            {
                lFirstColumn++;
            }

            var endColls = new AlfaDataSetColInfoArray(10);
            for (var n = 0; n < cols.Count; n++)
            {
                var colInfo = cols[n];
                // A column without children is skipped when hidden. A group is kept, and still
                // takes at least one column, even if none of its end columns is visible.
                if (colInfo.Columns.Count == 0 && !colInfo.IsVisible)
                {
                    continue;
                }

                endColls.Clear();
                // endColls is reused for every column, so it is cleared before GetEndColumns fills
                // it with that column's leaf columns.
                colInfo.GetEndColumns(endColls);
                for (var i = endColls.Count - 1; i >= 0; i--)
                {
                    if (!endColls[i].IsVisible)
                    {
                        endColls.RemoveAt(i);
                    }
                }
                var spanCount = 0;
                if (endColls.Count > 0)
                {
                    spanCount = endColls.Count - 1;
                }
                var caption = colInfo.ShowName;
                // A caption spans one column per visible end column. With col2 at 0 and three
                // visible end columns, spanCount is 2, oldCol is 1 and col2 becomes 3, so columns
                // 1 to 3 (plus lFirstColumn) are merged.
                var oldCol = col2 + 1;
                col2 = oldCol + spanCount;
                if (col2 != oldCol)
                {
                    xlsFile.MergeCells(row, lFirstColumn + oldCol, row, lFirstColumn + col2);
                }

                if (spanCount > 0)
                {
                    var lFormat = GetHeaderCellColSpanFormat(colInfo);
                    lFormat.Locked = true;
                    lFormat.Hidden = false;

                    // Pintar celdas hidden si las hubiera en el rango
                    var lFormatIndex = FormatsHash.GetOrCreateFormatIndex(ref xlsFile, lFormat);
                    for (var i = lFirstColumn + oldCol; i <= lFirstColumn + oldCol + spanCount; i++)
                    {
                        xlsFile.SetCellFormat(row, i, lFormatIndex);
                    }
                }
                var format1 = GetHeaderCellFormat(colInfo);
                format1.Hidden = false;
                format1.Locked = true;

                // The caption format is set on the last column of the span and the caption on its
                // first; for a single column both are the same cell.
                var formatIndex = FormatsHash.GetOrCreateFormatIndex(ref xlsFile, format1);
                xlsFile.SetCellFormat(row, lFirstColumn + col2, formatIndex);
                xlsFile.SetCellValue(row, lFirstColumn + oldCol, caption, formatIndex);
                // With a number column, the header format also goes onto the column just before
                // the data, where WriteTable put the 'Nr.' caption.
                if (_bNumberColumn)
                {
                    xlsFile.SetCellFormat(row, lFirstColumn, formatIndex);
                }

                // A positive minimum width sets the caption's first column to the larger of the
                // measured caption width and that minimum.
                if (aMinWidth > 0)
                {
                    var colW = GetColWidth(row, lFirstColumn + oldCol, format1, xlsFile);
                    xlsFile.SetColWidth(lFirstColumn + oldCol, colW < aMinWidth ? aMinWidth : colW);
                }

                // Children get a minimum width equal to the parent caption's measured width
                // divided by the parent's Depth, times 36, or 2800 when the caption is empty.
                // childCol is oldCol - 1, so the children start in the parent's first column.
                if (colInfo.Columns.Count > 0 && colInfo.Depth > 1)
                {
                    var strHeaderCol = xlsFile.GetStringFromCell(row, lFirstColumn + oldCol);
                    if (strHeaderCol != null && !string.IsNullOrEmpty(strHeaderCol.Value))
                    {
                        int w;
                        if (format1.Rotation != 0)
                        {
                            // For example, a rotated caption measuring 120 pixels high over a
                            // Depth of 2 gives 120 / 2 * 36 = 2160.
                            w = Convert.ToInt32(Math.Round(GetTextSize(format1, strHeaderCol).Height) / colInfo.Depth * 36);
                        }
                        else
                        {
                            w = Convert.ToInt32(Math.Round(GetTextSize(format1, strHeaderCol).Width) / colInfo.Depth * 36);
                        }

                        var level2 = level + 1;
                        var childCol = oldCol - 1;
                        CreateColumnHeaders(xlsFile, level2, colInfo.Columns, row + 1, childCol, w, objIdEnabled);
                    }
                    else
                    {
                        const int aMinWidth2 = 2800;
                        var level2 = level + 1;
                        var childCol = oldCol - 1;
                        CreateColumnHeaders(xlsFile, level2, colInfo.Columns, row + 1, childCol, aMinWidth2, objIdEnabled);
                    }
                }
            }
        }

        /// <summary>
        /// Both overloads measure text with the off-screen graphics from StartDocument, in the
        /// format's font at Size20 / 20 points (200 gives 10 points). They need StartDocument to
        /// have run and EndDocument not yet, since EndDocument sets that graphics object to null.
        /// </summary>
        public SizeF GetTextSize(TFlxFormat format, TRichString stringFromCell)
        {
            var font = new Font(format.Font.Name, format.Font.Size20/20f);
            var size = _serviceGraphics.MeasureString(stringFromCell.Value, font);
            font.Dispose();
            return size;
        }

        public SizeF GetTextSize(TFlxFormat format, string stringFromCell)
        {
            var font = new Font(format.Font.Name, format.Font.Size20 / 20f);
            var size = _serviceGraphics.MeasureString(stringFromCell, font);
            font.Dispose();
            return size;
        }

        /// <summary>
        /// Builds the format for a data cell from the default format. With cell info, its font and
        /// colors are used and sum rows are bold; without it, the column info applies and then the
        /// row info, which overrides the column. An unset font color becomes palette index 1, the
        /// SumCol column is bold, every border is a light gray hairline, and the result is unlocked
        /// so callers can lock it.
        /// </summary>
        public TFlxFormat GetCellFormat(XlsFile xlsFile, AlfaDataSetCellInfo cellInfo, AlfaDataSetRowInfo rowInfo, AlfaDataSetColInfo colInfo, int iRow)
        {
            var format = (TFlxFormat)DefaultFormat.Clone();
            // Transparent marks 'no color chosen', so the test below can tell whether any info set
            // a font color.
            format.Font.Color = _transparentExcelColor;
            if (cellInfo != null)
            {
                format = GetFormatFromCellInfo(cellInfo, format);
                if (DataSet.IsSumRow(iRow))
                {
                    format.Font.Style = format.Font.Style | TFlxFontStyles.Bold;
                }
            }
            else
            {
                format = GetFormatFromCollInfo(colInfo, format);
                format = GetFormatFromRowInfo(rowInfo, format);
            }

            if (format.Font.Color == TExcelColor.FromArgb(Color.Transparent.ToArgb()))
            {
                format.Font.Color = TExcelColor.FromIndex(1);
            }

            // A SumCol below 0 means there is no sum column.
            if (DataSet.Info.SumCol >= 0 && colInfo.ColIndex == DataSet.Info.SumCol)
                format.Font.Style = format.Font.Style | TFlxFontStyles.Bold;

            format.Borders.SetAllBorders(TFlxBorderStyle.Hair, TExcelColor.FromArgb(Color.LightGray.ToArgb()));
            format.Locked = false;
            return format;
        }

        /// <summary>
        /// Writes a CSV file with one line of comma-joined column entries, followed by one line per
        /// row built from the row's comma-joined image, and returns the header list.
        /// </summary>
        public List<string> CreateCsvFile(AlfaDataSet dsIpDs, string sFileName)
        {
            var sb = new StringBuilder();

            var lResHeaders = dsIpDs.Columns.Select(col => col).ToList();
            sb.AppendLine(string.Join(",", lResHeaders));

            foreach (var lDsRow in dsIpDs.Rows)
            {
                var lTmpStrRow = lDsRow.GetImage(",");
                sb.AppendLine(lTmpStrRow);
            }

            // File.WriteAllText replaces any existing file and writes UTF-8 without a byte order
            // mark.
            File.WriteAllText(sFileName, sb.ToString());

            return lResHeaders;
        }

        /// <summary>
        /// Copies the cell info's font name, style, font color and fill color onto format. The fill
        /// pattern becomes solid only when the fill color is neither transparent nor palette entry
        /// 57 or 24; otherwise no fill is drawn.
        /// </summary>
        private TFlxFormat GetFormatFromCellInfo(AlfaDataSetCellInfo cellInfo, TFlxFormat format)
        {
            if (cellInfo != null)
            {
                if (cellInfo.Font != null)
                {
                    format.Font.Name = cellInfo.Font.Name;
                    // Bold plus italic is mapped as a pair here; other combinations fall to the
                    // default case and keep the existing style.
                    switch (cellInfo.Font.Style)
                    {
                        case FontStyle.Bold | FontStyle.Italic:
                            format.Font.Style = TFlxFontStyles.Bold | TFlxFontStyles.Italic;
                            break;
                        case FontStyle.Bold:
                            format.Font.Style = TFlxFontStyles.Bold;
                            break;
                        case FontStyle.Italic:
                            format.Font.Style = TFlxFontStyles.Italic;
                            break;
                        case FontStyle.Regular:
                            format.Font.Style = TFlxFontStyles.None;
                            break;
                        case FontStyle.Strikeout:
                            format.Font.Style = TFlxFontStyles.StrikeOut;
                            break;
                        // Underline maps to no style, so underlined text is exported without
                        // underline.
                        case FontStyle.Underline:
                            format.Font.Style = TFlxFontStyles.None;
                            break;
                        default:
                            break;
                    }
                }
                format.Font.Color = TExcelColor.FromArgb(cellInfo.FgColor.ToArgb());
                format.FillPattern.FgColor = TExcelColor.FromArgb(cellInfo.BgColor.ToArgb());
                format.FillPattern.Pattern = TFlxPatternStyle.None;
                if (format.FillPattern.FgColor != _transparentExcelColor &&
                    format.FillPattern.FgColor != TExcelColor.FromIndex(57) &&
                    format.FillPattern.FgColor != TExcelColor.FromIndex(24))
                {
                    format.FillPattern.Pattern = TFlxPatternStyle.Solid;
                }
            }
            return format;
        }

        /// <summary>
        /// Row-info counterpart of GetFormatFromCellInfo, with the same color and fill rules.
        /// Combined font styles are not mapped and keep the existing style.
        /// </summary>
        private TFlxFormat GetFormatFromRowInfo(AlfaDataSetRowInfo rowInfo, TFlxFormat format)
        {
            if (rowInfo != null)
            {
                if (rowInfo.Font != null)
                {
                    format.Font.Name = rowInfo.Font.Name;
                    switch (rowInfo.Font.Style)
                    {
                        case FontStyle.Bold:
                            format.Font.Style = TFlxFontStyles.Bold;
                            break;
                        case FontStyle.Italic:
                            format.Font.Style = TFlxFontStyles.Italic;
                            break;
                        case FontStyle.Regular:
                            format.Font.Style = TFlxFontStyles.None;
                            break;
                        case FontStyle.Strikeout:
                            format.Font.Style = TFlxFontStyles.StrikeOut;
                            break;
                        case FontStyle.Underline:
                            format.Font.Style = TFlxFontStyles.None;
                            break;
                        default:
                            break;
                    }
                }
                format.Font.Color = TExcelColor.FromArgb(rowInfo.FgColor.ToArgb());
                format.FillPattern.FgColor = TExcelColor.FromArgb(rowInfo.BgColor.ToArgb());
                format.FillPattern.Pattern = TFlxPatternStyle.None;
                if (format.FillPattern.FgColor != _transparentExcelColor &&
                    format.FillPattern.FgColor != TExcelColor.FromIndex(57) &&
                    format.FillPattern.FgColor != TExcelColor.FromIndex(24))
                {
                    format.FillPattern.Pattern = TFlxPatternStyle.Solid;
                }
            }
            return format;
        }

        /// <summary>
        /// Column-info counterpart that uses the column's text font and colors, with the same fill
        /// rule.
        /// </summary>
        private TFlxFormat GetFormatFromCollInfo(AlfaDataSetColInfo colInfo, TFlxFormat format)
        {
            if (colInfo != null)
            {
                if (colInfo.TextFont != null)
                {
                    format.Font.Name = colInfo.TextFont.Name;
                    switch (colInfo.TextFont.Style)
                    {
                        case FontStyle.Bold:
                            format.Font.Style = TFlxFontStyles.Bold;
                            break;
                        case FontStyle.Italic:
                            format.Font.Style = TFlxFontStyles.Italic;
                            break;
                        case FontStyle.Regular:
                            format.Font.Style = TFlxFontStyles.None;
                            break;
                        case FontStyle.Strikeout:
                            format.Font.Style = TFlxFontStyles.StrikeOut;
                            break;
                        case FontStyle.Underline:
                            format.Font.Style = TFlxFontStyles.None;
                            break;
                        default:
                            break;
                    }
                }
                format.Font.Color = TExcelColor.FromArgb(colInfo.FgColor.ToArgb());
                format.FillPattern.FgColor = TExcelColor.FromArgb(colInfo.BgColor.ToArgb());
                format.FillPattern.Pattern = TFlxPatternStyle.None;
                if (format.FillPattern.FgColor != _transparentExcelColor &&
                    format.FillPattern.FgColor != TExcelColor.FromIndex(57) &&
                    format.FillPattern.FgColor != TExcelColor.FromIndex(24))
                {
                    format.FillPattern.Pattern = TFlxPatternStyle.Solid;
                }
            }
            return format;
        }

        /// <summary>
        /// Builds the format for a header caption: the column's font name, colors, caption
        /// alignment and rotation, vertical centering, then thin borders on all four sides in
        /// palette color 1. An unset font color falls back to palette index 1, and an unset fill to
        /// the scheme's header background.
        /// </summary>
        private TFlxFormat GetHeaderCellFormat(AlfaDataSetColInfo colInfo)
        {
            TFlxFormat xlsTypeFormat;
            TFlxFormat format;
            // InitFlxFormat's first out parameter lands in format and its second in xlsTypeFormat.
            // Both start as solid-filled clones of the default with transparent colors.
            InitFlxFormat(out format, out xlsTypeFormat);
            if (colInfo != null)
            {
                if (colInfo.TextFont != null)
                {
                    format.Font.Name = colInfo.TextFont.Name;
                }
                format.Font.Color = TExcelColor.FromArgb(colInfo.FgColor.ToArgb());
                format.FillPattern.FgColor = TExcelColor.FromArgb(colInfo.BgColor.ToArgb());
                switch (colInfo.CaptionAlignment)
                {
                    case HorizontalAlignment.Right:
                        format.HAlignment = THFlxAlignment.right;
                        break;
                    case HorizontalAlignment.Left:
                        format.HAlignment = THFlxAlignment.left;
                        break;
                    case HorizontalAlignment.Center:
                        format.HAlignment = THFlxAlignment.center;
                        break;
                }
                // RightToLeft maps to rotation 180 and TopToBottom to 90; LeftToRight and Mixed
                // stay horizontal.
                switch (colInfo.CaptionOrientation)
                {
                    case TextOrientation.RightToLeft:
                        format.Rotation = 180;
                        break;
                    case TextOrientation.TopToBottom:
                        format.Rotation = 90;
                        break;
                    case TextOrientation.LeftToRight:
                        format.Rotation = 0;
                        break;
                    case TextOrientation.Mixed:
                        format.Rotation = 0;
                        break;
                }
                format.VAlignment = TVFlxAlignment.center;
            }
            // From here on xlsTypeFormat is format, so the fallbacks and borders below act on the
            // format built above.
            xlsTypeFormat = format;
            if (xlsTypeFormat.Font.Color == _transparentExcelColor)
            {
                xlsTypeFormat.Font.Color = TExcelColor.FromIndex(1);
            }
            if (xlsTypeFormat.FillPattern.FgColor == _transparentExcelColor)
            {
                xlsTypeFormat.FillPattern.FgColor = TExcelColor.FromArgb(AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1.ToArgb());
            }
            xlsTypeFormat.Borders.Bottom.Color = TExcelColor.FromIndex(1);
            xlsTypeFormat.Borders.Bottom.Style = TFlxBorderStyle.Thin;
            xlsTypeFormat.Borders.Left.Color = TExcelColor.FromIndex(1);
            xlsTypeFormat.Borders.Left.Style = TFlxBorderStyle.Thin;
            xlsTypeFormat.Borders.Right.Color = TExcelColor.FromIndex(1);
            xlsTypeFormat.Borders.Right.Style = TFlxBorderStyle.Thin;
            xlsTypeFormat.Borders.Top.Color = TExcelColor.FromIndex(1);
            xlsTypeFormat.Borders.Top.Style = TFlxBorderStyle.Thin;
            return xlsTypeFormat;
        }

        /// <summary>
        /// Format for the cells covered by a spanning caption: centered, font color palette index
        /// 1, the header background when no fill is set, and thin borders on top and bottom only.
        /// </summary>
        private TFlxFormat GetHeaderCellColSpanFormat(AlfaDataSetColInfo colInfo)
        {
            TFlxFormat formatCol;
            TFlxFormat format;
            InitFlxFormat(out format, out formatCol);
            if (colInfo != null)
            {
                if (colInfo.TextFont != null)
                {
                    format.Font.Name = colInfo.TextFont.Name;
                }
                format.Font.Color = TExcelColor.FromArgb(colInfo.FgColor.ToArgb());
                format.FillPattern.FgColor = TExcelColor.FromArgb(colInfo.BgColor.ToArgb());
                format.HAlignment = THFlxAlignment.center;
            }
            formatCol = format;
            formatCol.Font.Color = TExcelColor.FromIndex(1);
            if (formatCol.FillPattern.FgColor == _transparentExcelColor)
            {
                formatCol.FillPattern.FgColor = TExcelColor.FromArgb(AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1.ToArgb());
            }
            formatCol.Borders.Bottom.Color = TExcelColor.FromIndex(1);
            formatCol.Borders.Bottom.Style = TFlxBorderStyle.Thin;
            formatCol.Borders.Top.Color = TExcelColor.FromIndex(1);
            formatCol.Borders.Top.Style = TFlxBorderStyle.Thin;
            return formatCol;
        }

        /// <summary>
        /// Produces two separate clones of the default format, each with a solid fill pattern and
        /// transparent font and fill colors, so callers can tell which colors they set.
        /// </summary>
        private void InitFlxFormat(out TFlxFormat formatCol, out TFlxFormat format)
        {
            formatCol = (TFlxFormat)DefaultFormat.Clone();
            formatCol.FillPattern.Pattern = TFlxPatternStyle.Solid;
            format = (TFlxFormat)DefaultFormat.Clone();
            format.FillPattern.Pattern = TFlxPatternStyle.Solid;
            formatCol.Font.Color = _transparentExcelColor;
            format.Font.Color = _transparentExcelColor;
            formatCol.FillPattern.FgColor = _transparentExcelColor;
            format.FillPattern.FgColor = _transparentExcelColor;
        }

        /// <summary>
        /// Loads the Aspose license from its stream the first time it is needed; later calls return
        /// at once because of the static flag. The flag is set only after SetLicense returns, so a
        /// load that throws is tried again on the next call.
        /// </summary>
        protected static void ActivateLicense()
        {
            if (bLicenseActivated)
            {
                return;
            }

            using (var stream = AsposeLicense.GetStream())
            {
                var asposeLicense = new License();
                asposeLicense.SetLicense(stream);
                bLicenseActivated = true;
            }
        }
    }
}
