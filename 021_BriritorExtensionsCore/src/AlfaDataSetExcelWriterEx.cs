/*
 * Writes AlfaDataSet contents into FlexCel workbooks and saves them as Excel files. WriteXls and
 * WriteDataTable write one table per call, and WriteDataSet writes one sheet per data set. Each
 * writer keeps a single XlsFile in _xls. StartDocument or StartDocumentNew resets it and prepares
 * the default format, the color cache and a measuring Graphics; the table methods then fill it,
 * and EndDocument frees the measuring objects before the public entry points save the file.
 * Headers come from CreateColumnHeaders, which recurses into nested columns and merges spanning
 * cells. Data rows come from CreateXlsRowValues, which picks a number format, cell style, image or
 * hyperlink for each value type. CurRow, DataSet and _bNumberColumn are shared between these
 * steps, so the order of header row, validations and data rows matters.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections;
using System.Drawing;
using System.IO;
using QuanoLix;
using AlfaCore;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using FlexCel.Draw;
using PrideRen;
using Briritor.Extensions.Core.DCT;
using Color = System.Drawing.Color;

namespace Briritor.Extensions.Core
{
    public class AlfaDataSetExcelWriterEx
    {
        #region Private

        /// <summary>
        /// Mirrors the current data set's ShowRowNumbers. WriteTable and WriteDataSet set it before
        /// calling CreateColumnHeaders, which reads it to shift every header one column to the
        /// right.
        /// </summary>
        private bool _bNumberColumn;
        private string _caption = "";
        /// <summary>
        /// Caches the nearest palette index per System.Drawing color; InitColorHash seeds it at
        /// each document start.
        /// </summary>
        protected readonly ColorToIndexHash ColorsHash = new ColorToIndexHash();
        /// <summary>
        /// Sheet row being written. WriteTable sets it to the header row, CreateXlsRows moves it to
        /// each new data row, and image placement, per-cell validation and the legend anchor all
        /// read it, so it must hold the right row before those calls.
        /// </summary>
        protected int CurRow;
        /// <summary>
        /// Data set being exported. GetCellFormat reads its sum-row and sum-column information, so
        /// it must be assigned before any row is formatted.
        /// </summary>
        protected AlfaDataSet DataSet;
        /// <summary>
        /// Workbook default format captured at document start. Every cell and header format begins
        /// as a clone of it, so later edits never change this shared instance.
        /// </summary>
        protected TFlxFormat DefaultFormat;
        /// <summary>
        /// Transparent expressed as an Excel color. The format builders use it as an unset marker
        /// that later steps replace with a real color.
        /// </summary>
        private readonly TExcelColor _transparentExcelColor = TExcelColor.FromArgb(Color.Transparent.ToArgb());
        private bool _addHeaderFooter = false;
        private AlfaModelSource _ms = null;
        /// <summary>
        /// Whenever this is not empty, it is raised as an exception message after the file has been
        /// saved.
        /// </summary>
        private string _errors = string.Empty;
        protected readonly FormatHash FormatsHash = new FormatHash();
        /// <summary>
        /// Cleared at each document start; CreateXlsRowValues adjoins link strings to it.
        /// </summary>
        private readonly AlfaStrArray _iconUrls = new AlfaStrArray();
        /// <summary>
        /// Its ExportType decides whether the HTML header, captions and footer are written.
        /// </summary>
        private readonly PORenderSettings _renderSettings;
        /// <summary>
        /// Measuring surface for GetTextSize. Initialize draws it on a 100 by 100 bitmap, and
        /// EndDocument disposes both.
        /// </summary>
        private Graphics _serviceGraphics;
        private Bitmap _serviceImage;
        private string _subCaption = "";
        private bool _useGroupping = true;

        /// <summary>
        /// Row source for WriteDataTable. It is called with 0, 1, 2 and so on, and must return the
        /// row at that index, or null once no rows are left.
        /// </summary>
        public DataTableRowProvider DataTableRowProvider;
        /// <summary>
        /// When true, WriteTable adds list validations for columns that carry a value range.
        /// </summary>
        public bool DataValidation;
        /// <summary>
        /// The single workbook this writer fills. The overloads without an XlsFile argument act on
        /// it, and each StartDocument call starts it over as a new file.
        /// </summary>
        private XlsFile _xls = new XlsFile(true);

        /// <summary>
        /// The model source is used for the HTML header and footer lookups, icon lookups and legend
        /// images; the render settings are kept for the whole life of the writer.
        /// </summary>
        public AlfaDataSetExcelWriterEx(AlfaModelSource aMs, PORenderSettings aRenderSettings)
        {
            _ms = aMs;
            _renderSettings = aRenderSettings;
        }

        /// <summary>
        /// A writer with the render settings of an Excel export with filters (as the data capture
        /// sheets are written).
        /// </summary>
        public AlfaDataSetExcelWriterEx(AlfaModelSource aMs) : this(aMs, new PORenderSettings { ExportType = AlfaExportType.Export })
        {
        }

        /// <summary>
        /// Creates the measuring Graphics only once, so repeated calls keep the existing pair.
        /// After EndDocument has disposed them, another call builds a fresh pair.
        /// </summary>
        public void Initialize()
        {
            if (_serviceGraphics == null)
            {
                _serviceImage = new Bitmap(100, 100);
                _serviceGraphics = Graphics.FromImage(_serviceImage);
            }
        }

        #region Format

        public void SetFormat(int row, int col, bool locked, bool hidden)
        {
            
            SetFormat(_xls, row, col, locked, hidden);
        }

        public void SetFormat(int row, int col, bool locked, bool hidden, TFlxFontStyles aFontStyle)
        {
            SetFormat(_xls, row, col, locked, hidden, aFontStyle);
        }

        /// <summary>
        /// Starts from the cell's visible format, so style set earlier is kept. Only the Locked and
        /// Hidden protection flags change before the format is registered and reapplied.
        /// </summary>
        public void SetFormat(XlsFile xls1, int row, int col, bool locked, bool hidden)
        {
            TFlxFormat format = xls1.GetCellVisibleFormatDef(row, col);
            format.Hidden = hidden;
            format.Locked = locked;
            xls1.SetCellFormat(row, col, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
        }

        /// <summary>
        /// Same as the overload above, but ORs aFontStyle into the existing font style, so styles
        /// can only be added, never removed. Callers that pass 0 change protection only.
        /// </summary>
        public void SetFormat(XlsFile xls1, int row, int col, bool locked, bool hidden, TFlxFontStyles aFontStyle)
        {
            TFlxFormat format = xls1.GetCellVisibleFormatDef(row, col);
            format.Hidden = hidden;
            format.Locked = locked;
            format.Font.Style |= aFontStyle;
            xls1.SetCellFormat(row, col, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
        }

        /// <summary>
        /// Sets the Hidden protection flag in a column format and applies that format to column
        /// col.
        /// </summary>
        public void SetColFormat(XlsFile xls1, int col, bool hidden)
        {
            TFlxFormat format = xls1.GetFormat(xls1.GetColFormat(1));
            format.Hidden = hidden;
            xls1.SetColFormat(col, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
        }

        public void SetColFormat(int col, bool hidden)
        {
            SetColFormat(_xls, col, hidden);
        }

        /// <summary>
        /// Rewrites the Locked flag of every cell in column col, from row 1 down to the sheet's
        /// last used row, and keeps the rest of each cell's format. On an empty sheet the loop does
        /// nothing.
        /// </summary>
        public void SetColLocked(XlsFile xls1, int col, bool locked)
        {
            int iMaxRow = xls1.RowCount;
            for (int i = 1; i <= iMaxRow; i++)
            {
                TFlxFormat format = xls1.GetFormat(xls1.GetCellFormat(i, col));
                format.Locked = locked;
                xls1.SetCellFormat(i, col, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// Resets the workbook with numberOfSheets sheets, plus one more when a summary sheet is
        /// wanted. It names sheet 1 Export, seeds the default format, color cache and measuring
        /// Graphics, and returns the same _xls instance. Example: numberOfSheets 2 with a summary
        /// gives three sheets; sheet 2 becomes ExportDefinition and is left active for the table
        /// that follows.
        /// </summary>
        public XlsFile StartDocument(int numberOfSheets, bool bViewSummarySheet)
        {
            int iSheetNumber = numberOfSheets;
            if (bViewSummarySheet)
            {
                iSheetNumber++;
            }

            _iconUrls.Clear();

            XlsFile xls1 = _xls;
            // NewFile discards everything written before, so any earlier content of this writer's
            // workbook is lost at this point.
            xls1.NewFile(iSheetNumber);


            xls1.ActiveSheet = 1;
            xls1.SheetName = "Export";

            InitColorHash(xls1);

            // Captured after NewFile so that the default format belongs to the new workbook.
            DefaultFormat = xls1.GetDefaultFormat;

            Initialize();

            // With exactly two data sheets, column 1 of sheet 1 gets a column format with the
            // hidden flag set.
            if (numberOfSheets == 2)
            {
                SetColFormat(1, true);
            }

            // In HTML mode the header goes in first. The caption and then the subcaption are each
            // appended one row below the last used row, in column numberOfSheets.
            if (_renderSettings.ExportType == AlfaExportType.Html)
            {
                InsertDocumentHeader(numberOfSheets);
                if (_caption != "")
                {
                    xls1.SetCellValue(xls1.RowCount + 1, numberOfSheets, _caption);
                    if (_subCaption != "")
                    {
                        xls1.SetCellValue(xls1.RowCount + 1, numberOfSheets, _subCaption);
                    }
                }
            }

            // With two or more sheets, the last data sheet is named ExportDefinition and stays
            // active, so whatever is written next lands there. Otherwise sheet 1 stays active.
            if (numberOfSheets >= 2)
            {
                xls1.ActiveSheet = numberOfSheets;
                xls1.SheetName = "ExportDefinition";
                SetColFormat(1, true);
            }
            else
            {
                xls1.ActiveSheet = 1;
            }

            return xls1;
        }

        private void InitColorHash(XlsFile xls1)
        {
            //PreCreate some colors so even empty sheets have a color index.
            ColorsHash.GetOrCreateColorIndex(xls1, Color.Transparent);
            ColorsHash.GetOrCreateColorIndex(xls1, AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1);
        }

        /// <summary>
        /// Returns to sheet 1 and, in HTML mode, appends the footer. It then disposes the measuring
        /// Graphics and bitmap, so GetTextSize needs Initialize again before it can measure.
        /// </summary>
        public void EndDocument(XlsFile xls1, int numberOfSheets)
        {
            xls1.ActiveSheet = 1;

            if (_renderSettings.ExportType == AlfaExportType.Html && _ms != null && _addHeaderFooter)
            {
                AlfaXmlObject footerDef = _ms.ViewManager.GetXmlObjectDef("HtmlExportFooter");
                if (footerDef != null && footerDef.XmlDef != string.Empty)
                {
                    // The lazy pattern removes each tag, including tags that span lines, and keeps
                    // the text between them: "<p>Total<br/>Sum</p>" becomes "TotalSum".
                    string html = Regex.Replace(footerDef.XmlDef, "<(.|\\n)*?>", string.Empty);
                    xls1.SetCellValue(xls1.RowCount + 1, numberOfSheets, html);
                    // RowCount now points at the row just written, so the footer cell is locked
                    // there.
                    SetFormat(xls1.RowCount, numberOfSheets, true, false);
                }
            }

            if (_serviceGraphics != null)
            {
                _serviceGraphics.Dispose();
                _serviceGraphics = null;
            }
            if (_serviceImage != null)
            {
                _serviceImage.Dispose();
                _serviceImage = null;
            }
        }

        /// <summary>
        /// Appends the model's HtmlExportHeader one row below the last used row in column 1, strips
        /// its tags the same way as the footer, and locks the cell. Nothing is written outside HTML
        /// mode, without a model source, without the header and footer switch, or when the
        /// definition is empty.
        /// </summary>
        public void InsertDocumentHeader(XlsFile xls1, int numberOfSheets)
        {
            if (_renderSettings.ExportType == AlfaExportType.Html && _ms != null && _addHeaderFooter)
            {
                AlfaXmlObject headerDef = _ms.ViewManager.GetXmlObjectDef("HtmlExportHeader");
                if (headerDef != null && headerDef.XmlDef != string.Empty)
                {
                    string html = Regex.Replace(headerDef.XmlDef, "<(.|\\n)*?>", string.Empty);
                    xls1.SetCellValue(xls1.RowCount + 1, 1, html);
                    SetFormat(xls1.RowCount, 1, true, false);
                }
            }
        }

        public void InsertDocumentHeader(int numberOfSheets)
        {
            InsertDocumentHeader(_xls, numberOfSheets);
        }

        /// <summary>
        /// Uses one sheet, so in HTML mode the footer goes to column 1.
        /// </summary>
        public void EndDocument()
        {
            EndDocument(_xls, 1);
        }

        public void EndDocument(int numberOfSheets)
        {
            EndDocument(_xls, numberOfSheets);
        }

        /// <summary>
        /// Convenience overloads that pass no legend, no object-id column and no summary sheet.
        /// </summary>
        public void WriteXls(string aFileName, AlfaDataSet aDataSet)
        {
            WriteXls(aFileName, aDataSet, null);
        }

        public void WriteXls(string aFileName, AlfaDataSet aDataSet, AlfaPOLegend aLegend)
        {
            WriteXls(aFileName, aDataSet, aLegend, false);
        }

        public void WriteXls(string aFileName, AlfaDataSet aDataSet, AlfaPOLegend aLegend, bool objIdEnabled)
        {
            WriteXls(aFileName, aDataSet, aLegend, objIdEnabled, null);
        }

        /// <summary>
        /// Saving happens in finally, so the file is written even when the table write throws.
        /// After saving, a non-empty _errors is raised as an exception.
        /// </summary>
        public void WriteXls(string aFileName, AlfaDataSet aDataSet, AlfaPOLegend aLegend, bool objIdEnabled,
                             AlfaViewSummary aViewSummary)
        {
            DataSet = aDataSet;
            XlsFile xls1 = _xls;
            try
            {
                WriteXls(xls1, aDataSet, aLegend, objIdEnabled, aViewSummary);
            }
            finally
            {
                if (xls1 != null)
                {
                    // More than 65535 rows or more than 255 columns switches an .xls file name to
                    // .xlsx before saving. Example: 70000 rows with "report.xls" saves as
                    // "report.xlsx".
                    if ((aDataSet.Count > 65535) || (aDataSet.Columns.Count > 255))
                    {
                        FileInfo fileInfo = new FileInfo(aFileName);
                        if (fileInfo.Extension == ".xls")
                        {
                            aFileName = aFileName.Replace(".xls", ".xlsx");
                        }
                    }
                    xls1.Save(aFileName);
                    if (!string.IsNullOrEmpty(_errors))
                    {
                        throw new Exception(_errors);
                    }
                }
            }
        }

        /// <summary>
        /// Lays out the document. With objIdEnabled, two data sheets are created and the summary
        /// goes on sheet 3; otherwise there is one data sheet and the summary goes on sheet 2.
        /// StartDocument and EndDocument act on _xls, so xls1 is expected to be that same workbook,
        /// as the file-name overload passes it.
        /// </summary>
        public void WriteXls(XlsFile xls1, AlfaDataSet aDataSet, AlfaPOLegend aLegend, bool objIdEnabled,
                             AlfaViewSummary aViewSummary)
        {
            bool exportViewSummary = (aViewSummary != null) && !aViewSummary.IsEmpty;

            int iSheetNumberForSummary = 2;
            if (objIdEnabled)
            {
                StartDocument(2, exportViewSummary);
                iSheetNumberForSummary = 3;
            }
            else
            {
                StartDocument(1, exportViewSummary);
            }

            // The table goes to whichever sheet StartDocument left active.
            WriteTable(xls1, aDataSet, aLegend, objIdEnabled);


            if (exportViewSummary)
            {
                ExportViewSummary(xls1, iSheetNumberForSummary, aViewSummary);
            }

            // Both paths return to sheet 1 and release the measuring objects; the sheet count only
            // chooses the HTML footer column.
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
        /// Writes rows taken from DataTableRowProvider rather than from ds, one sheet row per
        /// provided row, until the provider returns null. Like WriteXls, it saves in finally and
        /// raises _errors afterwards.
        /// </summary>
        public void WriteDataTable(string aFileName, AlfaDataSet ds, AlfaPOLegend aLegend,
                                   AlfaViewSummary aViewSummary)
        {
            try
            {
                DataSet = ds;

                bool exportViewSummary = (aViewSummary != null) && !aViewSummary.IsEmpty;
                int iSheetNumberForSummary = 2;

                StartDocument(1, exportViewSummary);

                int firstColumn = 0;

                TFlxFormat format = (TFlxFormat) DefaultFormat.Clone();

                // Widths are seeded from the column definitions and passed by reference, so
                // CreateXlsRowValues can grow them as rows are measured.
                int[] colWidths = new int[ds.Info.Columns.Count];
                for (int i = 0; i < colWidths.Length; i++)
                {
                    colWidths[i] = ds.Info.Columns[i].Width;
                }

                int iRow = 0;
                while (true)
                {
                    AlfaDataSetRow newLine = DataTableRowProvider(iRow);

                    if (newLine == null)
                    {
                        break;
                    }

                    // The data set is cut down to the current row alone, so the row index 0 passed
                    // below makes the data set's cell lookups address this row.
                    ds.Rows.Clear();
                    ds.Rows.Add(newLine);

                    // Each row goes below the last used row, so sheet positions follow RowCount
                    // rather than iRow.
                    CurRow = _xls.RowCount + 1;

                    // Row numbers count from 1: the fifth provided row, iRow 4, gets 5 in column 1
                    // with number format 0, and its values then start one column further to the
                    // right.
                    if (ds.Info.ShowRowNumbers)
                    {
                        int id = iRow + 1;
                        TFlxFormat idFormat = (TFlxFormat) DefaultFormat.Clone();
                        idFormat.Format = "0";
                        _xls.SetCellValue(CurRow, firstColumn + 1, id,
                                          FormatsHash.GetOrCreateFormatIndex(ref _xls, idFormat));
                        SetFormat(CurRow, firstColumn + 1, true, false, 0);
                    }

                    // ds.Info.Columns is passed as it stands here, while WriteTable and
                    // CreateXlsRows pass the end columns of nested headers.
                    CreateXlsRowValues(ref _xls, ds.Info.ShowRowNumbers ? firstColumn + 1 : firstColumn, ref colWidths, ref format, ds.Info.Columns, newLine, ds, 0,
                                       false);

                    iRow++;
                }

                // The legend image is anchored five rows below the last data row, starting at the
                // first column, at its own pixel size. The image and the temporary Graphics are
                // disposed whether adding succeeds or not.
                if (aLegend != null)
                {
                    Graphics serviceGraphics = null;
                    Image legendImage = null;
                    try
                    {
                        serviceGraphics = Graphics.FromHwnd(IntPtr.Zero);
                        legendImage = aLegend.GetImage(serviceGraphics, _ms);
                        _xls.AddImage(legendImage,
                                      new TImageProperties(
                                          new TClientAnchor(TFlxAnchorType.MoveAndResize, CurRow + 5, 5, firstColumn + 1, 5,
                                                            legendImage.Height, legendImage.Width, _xls), string.Empty));
                    }
                    finally
                    {
                        if (serviceGraphics != null)
                        {
                            serviceGraphics.Dispose();
                        }

                        if (legendImage != null)
                        {
                            legendImage.Dispose();
                        }
                    }
                }

                // The summary always goes to sheet 2 here, because StartDocument was called with
                // one data sheet.
                if (exportViewSummary)
                {
                    ExportViewSummary(_xls, iSheetNumberForSummary, aViewSummary);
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
                        throw new Exception(_errors);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a two-column Caption and Value list below the sheet's last used row; on an empty
        /// sheet the titles go to row 1 and item i to row i + 2. A non-empty item shows only its
        /// translated caption across merged columns 1 and 2. An empty item with any caption other
        /// than "&amp;nbsp" gets caption and value side by side. An empty item captioned
        /// "&amp;nbsp" shows its value across the merged pair.
        /// </summary>
        private void ExportViewSummary(XlsFile xls1, int aSheetNumber, AlfaViewSummary aViewSummary)
        {
            xls1.ActiveSheet = aSheetNumber;
            xls1.SheetName = Tr.Translate("Filter Summary");

            AlfaViewSummaryItemArray items = aViewSummary.GetAllItems();
            int rowCount = xls1.RowCount;
            xls1.SetCellValue(rowCount + 1, 1, Tr.Translate("Caption"));
            xls1.SetCellValue(rowCount + 1, 2, Tr.Translate("Value"));
            for (int i = 0; i < items.Count; i++)
            {
                AlfaViewSummaryItem item = items[i];
                int curRow = i + rowCount + 2;
                if (!item.IsEmpty)
                {
                    xls1.MergeCells(curRow, 1, curRow, 2);
                    xls1.SetCellValue(curRow, 1, Tr.TranslateMM(item.Caption));
                }
                else if (item.Caption != "&nbsp")
                {
                    xls1.SetCellValue(curRow, 1, Tr.TranslateMM(item.Caption));
                    xls1.SetCellValue(curRow, 2, item.Value);
                }
                else
                {
                    xls1.MergeCells(curRow, 1, curRow, 2);
                    xls1.SetCellValue(curRow, 1, item.Value);
                }
            }
        }

        /// <summary>
        /// Writes the header row, the optional validations and the data rows of ds to the active
        /// sheet, starting one row below the last used row. Only level-0 rows are collected into
        /// groups and handed to CreateXlsRows. With objIdEnabled the data move one column to the
        /// right, and column 1 is set to zero width afterwards.
        /// </summary>
        public void WriteTable(XlsFile xls1, AlfaDataSet ds, AlfaPOLegend legend, bool objIdEnabled)
        {
            AlfaDataSetRowArray groups = new AlfaDataSetRowArray();
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i].Level == 0)
                {
                    groups.Add(ds[i]);
                }
            }

            DataSet = ds;

            int firstColumn = 0;
            if (objIdEnabled)
            {
                firstColumn = 1;
            }

            TFlxFormat format = (TFlxFormat) DefaultFormat.Clone();

            // Returns without writing when there are no columns or when the info defines no end
            // columns. Only a missing info with columns present reaches the translated error
            // below.
            if ((DataSet.Columns.Count == 0) ||
                ((DataSet.Info != null) && (ds.Info.GetEndColumns().Count == 0)))
            {
                return;
            }

            AlfaDataSetInfo info = DataSet.Info;

            if (info == null)
            {
                throw new Exception(
                    Tr.Translate(
                        "An error occurred with the generation of the Excel file because the AlfaDataSetInfo was not set."));
            }

            _bNumberColumn = info.ShowRowNumbers;

            // CurRow stays on the header row until CreateXlsRows runs, and CreateDataValidations
            // relies on that to find the header cells.
            CurRow = xls1.RowCount + 1;

            if (_bNumberColumn)
            {
                xls1.SetCellValue(CurRow, firstColumn + 1, "Nr.");
                SetFormat(CurRow, firstColumn + 1, true, false);
            }

            // Headers start at logical column 0; CreateColumnHeaders adds the object-id and
            // number-column offsets itself.
            CreateColumnHeaders(xls1, 0, info.Columns, CurRow, 0, 0, objIdEnabled);

            if (DataValidation)
            {
                CreateDataValidations(ref xls1, info.Columns);
            }

            CreateXlsRows(ref xls1, DataSet, groups, firstColumn, ref format, _bNumberColumn);

            if (objIdEnabled)
            {
                xls1.SetColWidth(1, 0);
            }

            // Anchored five rows under CurRow, which after CreateXlsRows is the last data row.
            if (legend != null)
            {
                Graphics serviceGraphics = null;
                Image legendImage = null;
                try
                {
                    serviceGraphics = Graphics.FromHwnd(IntPtr.Zero);
                    legendImage = legend.GetImage(serviceGraphics, _ms);
                    xls1.AddImage(legendImage,
                                  new TImageProperties(
                                      new TClientAnchor(TFlxAnchorType.MoveAndResize, CurRow + 5, 5, firstColumn + 1, 5,
                                                        legendImage.Height, legendImage.Width, xls1), string.Empty));
                }
                finally
                {
                    if (serviceGraphics != null)
                    {
                        serviceGraphics.Dispose();
                    }
                    if (legendImage != null)
                    {
                        legendImage.Dispose();
                    }
                }
            }
        }


        /// <summary>
        /// Builds list validations for columns whose range has values and whose header can be
        /// found. It adds a hidden sheet named ReferenceData plus the active sheet's index, copies
        /// each column's list values there, and points a named range and a validation at them.
        /// </summary>
        private void CreateDataValidations(ref XlsFile xlsFile, AlfaDataSetColInfoArray cols)
        {
            xlsFile.AddSheet();
            int origSheet = xlsFile.ActiveSheet;
            string newSheetName = "ReferenceData" + origSheet.ToString();
            // The new sheet is the last one. It is named and hidden while active, and then the
            // original sheet is made active again.
            xlsFile.ActiveSheet = xlsFile.SheetCount;
            xlsFile.SheetName = newSheetName;
            xlsFile.ActiveSheetByName = newSheetName;
            xlsFile.SheetVisible = TXlsSheetVisible.Hidden;
            xlsFile.ActiveSheet = origSheet;

            foreach (AlfaDataSetColInfo col in cols)
            {
                if (col.Range != null)
                {
                    if (col.Range.Count > 0)
                    {
                        AlfaStrArray stringsForDataValidation = col.Range.GetColumnStrArray(0, false);
                        if (stringsForDataValidation.Count > 0)
                        {
                            // The header is located by searching for the column's ShowName in the
                            // header row. If it is not found, that column gets
                            // no validation.
                            TCellAddress cellAddress =
                                xlsFile.Find(col.ShowName,
                                             new TXlsCellRange(CurRow, 1, CurRow, xlsFile.ColCount), null,
                                             false, true, false, false);

                            if (cellAddress != null)
                            {
                                // Splits the header reference into column letters and row number:
                                // "C5" gives chars "C" and newRow 5.
                                string s = cellAddress.CellRef;
                                int indexOfNumbers = s.IndexOfAny("0123456789".ToCharArray());
                                string chars = s.Substring(0, indexOfNumbers);
                                int newRow = int.Parse(s.Substring(indexOfNumbers));

                                int currentRow = 1;
                                int currentCol = cellAddress.Col;

                                foreach (string d in stringsForDataValidation)
                                {
                                    // The list values go to the hidden reference sheet, the last
                                    // sheet, starting at row 1 in the header's column. Each
                                    // value takes one row downward.
                                    xlsFile.SetCellValue(xlsFile.SheetCount, currentRow++, currentCol, d, -1);
                                }

                                // Validation starts on the row under the header, so with the
                                // header in C5 the range runs from C6 down to row 1048576 of that
                                // column.
                                string validationRangeString = chars + (newRow + 1).ToString();

                                // The range's ThrowValueException fills the validation flag that
                                // the per-cell overload always sets to true.
                                bool shouldThrowInvalidException = col.Range.ThrowValueException;

                                // The name refers to the copied values. With three values under
                                // header C on data sheet 1, it becomes =ReferenceData1!$C$1:$C$3.
                                TXlsNamedRange dataValidationItems =
                                    new TXlsNamedRange(col.Range.Name, 0, 0, "=" + newSheetName + "!$" + chars + "$1:$" + chars + "$" + stringsForDataValidation.Count);
                                dataValidationItems.Name = col.Range.Name;
                                xlsFile.SetNamedRange(dataValidationItems);

                                TDataValidationInfo dataValidationInfo =
                                    new TDataValidationInfo(TDataValidationDataType.List,
                                                            TDataValidationConditionType.Between,
                                                            "=" + col.Range.Name, null, false, true, true,
                                                            shouldThrowInvalidException, "Error!",
                                                            "Error occurred!", false, "Value needed!", string.Empty,
                                                            TDataValidationIcon.Information);

                                xlsFile.AddDataValidation(new TXlsCellRange(validationRangeString + ":" + chars + "1048576"),
                                                          dataValidationInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a list validation to one cell of row CurRow, built from the range's Name values
        /// joined with commas. It returns at once when there is no range or the range is empty. Any
        /// validation already on the cell is cleared first, so the cell's own list replaces a
        /// column-wide one.
        /// </summary>
        private void CreateDataValidations(ref XlsFile xlsFile, AlfaDataSetCellInfo cellInfo, int col)
        {
            int row = CurRow;

            if (cellInfo.Range != null)
            {
                if (cellInfo.Range.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            string strValidation = cellInfo.Range.GetCombinedString("Name", ",");

            //who needs to find cr lf in a excel selection?
            strValidation = strValidation.Replace("\r\n", ",");

            // The list is passed as a quoted literal, so the values Yes and No become the formula
            // ="Yes,No" and each comma-separated part is one choice.
            TDataValidationInfo dataValidationInfo =
                new TDataValidationInfo(TDataValidationDataType.List,
                                        TDataValidationConditionType.Between,
                                        "=\"" + strValidation + "\"", null, false,
                                        true, true, true, "Error!", "Error occurred!", false, "Value needed!",
                                        string.Empty,
                                        TDataValidationIcon.Information);

            TXlsCellRange xlsCellRange = new TXlsCellRange(row, col, row, col);
            xlsFile.ClearDataValidation(xlsCellRange);
            xlsFile.AddDataValidation(xlsCellRange, dataValidationInfo);
        }

        /// <summary>
        /// Writes each given row below the last used row. With numberColumn, firstColumn moves one
        /// column to the right and holds the 1-based row number: with firstColumn 0, numbers go to
        /// column 1 and values start at column 2. Measured widths collect in a local array that
        /// starts at zero.
        /// </summary>
        public void CreateXlsRows(ref XlsFile xls1, AlfaDataSet ds, AlfaDataSetRowArray rows, int firstColumn,
                                  ref TFlxFormat format, bool numberColumn)
        {
            AlfaDataSetColInfoArray endColumns = ds.Info.GetEndColumns();
            if (numberColumn)
            {
                firstColumn++;
            }
            int[] colWidths = new int[endColumns.Count];
            for (int ic = 0; ic < endColumns.Count; ic++)
            {
                colWidths[ic] = 0;
            }
            for (int ir = 0; ir < rows.Count; ir++)
            {
                AlfaDataSetRow dsRow = rows[ir];
                // CurRow follows RowCount, so it becomes the new row before any cell or image of
                // that row is written.
                CurRow = xls1.RowCount + 1;

                if (numberColumn)
                {
                    int id = ir + 1;
                    TFlxFormat idFormat = (TFlxFormat) DefaultFormat.Clone();
                    idFormat.Format = "0";
                    xls1.SetCellValue(CurRow, firstColumn, id,
                                      FormatsHash.GetOrCreateFormatIndex(ref xls1, idFormat));
                    SetFormat(CurRow, firstColumn, true, false, 0);
                }

                CreateXlsRowValues(ref xls1, firstColumn, ref colWidths, ref format, endColumns, dsRow, ds, ir, false);
            }
        }

        /// <summary>
        /// Writes rows starting at firstRow instead of after the last used row, and advances CurRow
        /// by one per row. At the end it sets each data column to the widest width measured. It
        /// assigns DataSet and calls Initialize itself, but DefaultFormat must already be set from
        /// an earlier document start or AppendColumnHeaders.
        /// </summary>
        public void AppendXlsRows(ref XlsFile xls1, AlfaDataSet ds, AlfaDataSetRowArray rows, int firstColumn,
                                  int firstRow, bool numberColumn)
        {
            DataSet = ds;
            CurRow = firstRow;
            Initialize();
            AlfaDataSetColInfoArray endColumns = ds.Info.GetEndColumns();
            TFlxFormat format = (TFlxFormat) DefaultFormat.Clone();
            if (numberColumn)
            {
                firstColumn++;
            }
            int[] colWidths = new int[endColumns.Count];
            for (int ic = 0; ic < endColumns.Count; ic++)
            {
                colWidths[ic] = 0;
            }
            for (int ir = 0; ir < rows.Count; ir++)
            {
                AlfaDataSetRow dsRow = rows[ir];

                if (numberColumn)
                {
                    int id = ir + 1;
                    TFlxFormat idFormat = (TFlxFormat) DefaultFormat.Clone();
                    idFormat.Format = "0";
                    xls1.SetCellValue(CurRow, firstColumn, id,
                                      FormatsHash.GetOrCreateFormatIndex(ref xls1, idFormat));
                    SetFormat(xls1, CurRow, firstColumn, true, false, 0);
                }

                CreateXlsRowValues(ref xls1, firstColumn, ref colWidths, ref format, endColumns, dsRow, ds, ir, false);
                CurRow++;
            }
            // Example: with firstColumn 1 after the number-column shift, end column 0 sets the
            // width of sheet column 2.
            for (int ic = 0; ic < endColumns.Count; ic++)
            {
                xls1.SetColWidth(firstColumn + ic + 1, colWidths[ic]);
            }
        }

        /// <summary>
        /// Each deletion works on the sheet left by the previous one, so an id refers to the row
        /// position at that moment, not to the numbering before the call.
        /// </summary>
        public void RemoveXlsRows(ref XlsFile xls1, int[] rowIds)
        {
            foreach (int rowId in rowIds)
            {
                TXlsCellRange range = new TXlsCellRange(rowId, 1, rowId, xls1.ColCount);
                xls1.DeleteRange(range, TFlxInsertMode.ShiftRowDown);
            }
        }

        /// <summary>
        /// Strips the first matching prefix among Icon:, Small:, Large: and Free:, ignoring case,
        /// so "small:Save" looks up "Save". A prefix only counts at position 0.
        /// </summary>
        private static Bitmap GetIcon(AlfaModelSource aMs, AlfaDataSetColSubType subType, string anIconName)
        {
            AlfaStrArray trims = new AlfaStrArray("Icon:,Small:,Large:,Free:", ',');
            for (int i = 0; i < trims.Count; i++)
            {
                string trim = trims[i];
                if (anIconName.IndexOf(trim, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    anIconName = anIconName.Substring(trim.Length);
                    break;
                }
            }

            Bitmap bitmap = null;

            AlfaIcon icon = null;

            // With the default subtype, the icon is always looked up. Among other subtypes, only
            // Picture, Link and CalendarEvent look it up, so any other subtype yields no bitmap and
            // no image.
            if (subType != default(AlfaDataSetColSubType))
            {
                switch (subType)
                {
                    case AlfaDataSetColSubType.Picture:
                    case AlfaDataSetColSubType.Link:
                    case AlfaDataSetColSubType.CalendarEvent:
                        icon = aMs.IconManager.GetIcon(anIconName, AlfaIconType.Small);
                        break;
                }
            }
            else
            {
                icon = aMs.IconManager.GetIcon(anIconName, AlfaIconType.Small);
            }

            // The copy's bottom-left pixel color is taken as the background and made transparent
            // throughout the bitmap.
            if (icon != null)
            {
                bitmap = new Bitmap(icon.Image);

                Color color = bitmap.GetPixel(0, bitmap.Height - 1);
                bitmap.MakeTransparent(color);
            }

            return bitmap;
        }

        /// <summary>
        /// Writes one sheet row at CurRow for the given columns, placing column j at sheet column
        /// firstColumn + j + 1. For each value it resolves the cell style, chooses an Excel number
        /// format by value type, and adds images or hyperlinks where the cell info asks for them.
        /// It also merges spanned cells and records the widest measured text in colWidths[j].
        /// </summary>
        public void CreateXlsRowValues(ref XlsFile xls1, int firstColumn, ref int[] colWidths, ref TFlxFormat format,
                                       AlfaDataSetColInfoArray cols, AlfaDataSetRow dsRow, AlfaDataSet ds, int iRow,
                                       bool subrow)
        {
            AlfaDataSetRowInfo rowInfo = dsRow.RowInfo;
            bool isSumRow = ds.IsSumRow(iRow);

            for (int j = 0; j < cols.Count; j++)
            {
                AlfaDataSetColInfo colInfo = cols[j];
                // Values and cell infos are read by the column's ColIndex, while the extended cell
                // info below is looked up by the position j.
                AlfaValue value = dsRow[colInfo.ColIndex];

                AlfaDataSetCellInfo cellInfo = dsRow.GetCellInfo(colInfo.ColIndex);

                //cells, for instance in sumrows, can also have validations.  existing validations are overwritten, so we should
                //respect this while generating the export.
                if (cellInfo != null && cellInfo.Range != null && cellInfo.Range.Count > 0)
                {
                    CreateDataValidations(ref xls1, cellInfo, firstColumn + j + 1);
                }

                string hrefStr = string.Empty;
                // Subrows get their style from GetExtendedCellInfoEx, which searches the row's own
                // cells; other rows use the data set's lookup by row index.
                AlfaDataSetCellInfo dsCellInfo =
                    subrow
                        ? GetExtendedCellInfoEx(ds, colInfo, dsRow, iRow, j)
                        : ds.GetExtendedCellInfo(iRow, j);

                if (hrefStr != string.Empty)
                {
                    _iconUrls.Adjoin(hrefStr);
                }
                else
                {
                    if (value.Defined())
                    {
                        switch (value.Type)
                        {
                            // Without a column ValueFormat, dates use the regional date format
                            // with ";@" appended. The DateTime case does the same with the
                            // regional date-time format.
                            case AlfaValueType.Date:
                                format = GetCellFormat(xls1, dsCellInfo, rowInfo, colInfo, iRow);
                                format.Format =
                                    string.IsNullOrEmpty(colInfo?.ValueFormat)
                                        ? TFlxNumberFormat.RegionalDateString + ";@"
                                        : colInfo.ValueFormat;
                                format.VAlignment = TVFlxAlignment.top;
                                format.Hidden = false;
                                format.Locked = true;
                                xls1.SetCellValue(CurRow, firstColumn + j + 1,
                                                  ((AlfaDateTimeValue) value).Datum,
                                                  FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                break;
                            case AlfaValueType.DateTime:
                                format = GetCellFormat(xls1, dsCellInfo, rowInfo, colInfo, iRow);
                                format.Format =
                                    string.IsNullOrEmpty(colInfo?.ValueFormat)
                                        ? TFlxNumberFormat.RegionalDateTimeString + ";@"
                                        : colInfo.ValueFormat;
                                format.VAlignment = TVFlxAlignment.top;
                                format.Hidden = false;
                                format.Locked = true;
                                xls1.SetCellValue(CurRow, firstColumn + j + 1,
                                                  ((AlfaDateTimeValue) value).Datum,
                                                  FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                break;
                            // [h] counts total hours, so a span of 26 hours shows as 26:00:00
                            // instead of wrapping at a day.
                            case AlfaValueType.TimeSpan:
                                format = GetCellFormat(xls1, dsCellInfo, rowInfo, colInfo, iRow);
                                format.Format =
                                    string.IsNullOrEmpty(colInfo?.ValueFormat) ? "[h]:mm:ss" : colInfo.ValueFormat;
                                format.VAlignment = TVFlxAlignment.top;
                                format.Hidden = false;
                                format.Locked = true;
                                xls1.SetCellValue(CurRow, firstColumn + j + 1,
                                                  value.Datum,
                                                  FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                break;
                            // Text and picture values are written as text with format @. CRLF is
                            // reduced to LF so that each line break counts once.
                            case AlfaValueType.Picture:
                            case AlfaValueType.Text:
                                format = GetCellFormat(xls1, dsCellInfo, rowInfo, colInfo, iRow);
                                format.Format = "@";
                                format.VAlignment = TVFlxAlignment.top;
                                string id = value.ToTranslatedString().Replace("\r\n", "\n");
                                string similarMapString = id;

                                // A value holding Icon: becomes an image anchored in the cell, and
                                // no text is written for it.
                                if (similarMapString.Contains("Icon:"))
                                {
                                    InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, dsCellInfo, similarMapString);
                                }
                                else if (dsCellInfo != null && dsCellInfo.Data != string.Empty)
                                {
                                    similarMapString = dsCellInfo.Data.Replace("\r\n", "\n");
                                    if (dsCellInfo.SubType == AlfaDataSetColSubType.Picture ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.Picture)
                                    {
                                        InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, dsCellInfo,
                                                            similarMapString);
                                    }
                                    else if (dsCellInfo.SubType == AlfaDataSetColSubType.Link ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.Link ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.CalendarEvent ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.DbFileLink)
                                    {
                                        InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, dsCellInfo,
                                                            similarMapString);
                                        format.HAlignment = THFlxAlignment.left;
                                        if (id.Contains("\n"))
                                        {
                                            format.WrapText = true;
                                        }

                                        format.Hidden = false;
                                        format.Locked = true;

                                        xls1.SetCellValue(CurRow, firstColumn + j + 1, id,
                                                          FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                        if (string.IsNullOrWhiteSpace(value.ToString()))
                                        {
                                            xls1.SetCellFormat(CurRow, firstColumn + j + 1,
                                                               FormatsHash.GetOrCreateFormatIndex(ref xls1,
                                                                                                  format));
                                        }
                                    }
                                }
                                else if (Uri.IsWellFormedUriString(similarMapString, UriKind.Absolute))
                                {
                                    if (similarMapString.Contains("\n"))
                                    {
                                        format.WrapText = true;
                                    }
                                    format.Hidden = false;
                                    format.Locked = true;

                                    format.Font.Color = TExcelColor.FromArgb(Color.Blue.ToArgb());

                                    Uri uriResult;
                                    bool result = Uri.TryCreate(similarMapString, UriKind.Absolute, out uriResult);

                                    xls1.SetCellValue(CurRow, firstColumn + j + 1, similarMapString,
                                                        FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    if (result)
                                   {
                                        xls1.AddHyperLink(new TXlsCellRange(CurRow, firstColumn + j + 1, CurRow, firstColumn + j + 1), new THyperLink(THyperLinkType.URL, uriResult.AbsoluteUri, similarMapString, "", ""));
                                   }
                                }
                                else
                                {
                                    if (similarMapString.Contains("\n"))
                                    {
                                        format.WrapText = true;
                                    }
                                    format.Hidden = false;
                                    format.Locked = true;
                                    xls1.SetCellValue(CurRow, firstColumn + j + 1, similarMapString,
                                                      FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                }
                                // When the text is blank, the cell format is applied once more on
                                // its own, so the cell keeps its borders and fill even without
                                // visible content.
                                if (string.IsNullOrWhiteSpace(similarMapString))
                                {
                                    xls1.SetCellFormat(CurRow, firstColumn + j + 1,
                                                       FormatsHash.GetOrCreateFormatIndex(ref xls1,
                                                                                          format));
                                }
                                break;

                            // Reals are rounded to two decimals by a round trip through the
                            // current culture's N2 text: 3.14159 becomes "3.14" and is written
                            // back as the number 3.14 with format #,##0.00.
                            case AlfaValueType.Real:
                                format = GetCellFormat(xls1, dsCellInfo, rowInfo, colInfo, iRow);
                                format.Format = "#,##0.00";
                                format.VAlignment = TVFlxAlignment.top;

                                double p = ((AlfaRealValue) value).Datum;

                                string realDatum = p.ToString("N2");


                                if (dsCellInfo != null && dsCellInfo.Data != string.Empty)
                                {
                                    string data = dsCellInfo.Data.Replace("\r\n", "\n");
                                    if (dsCellInfo.SubType == AlfaDataSetColSubType.Picture ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.Picture)
                                    {
                                        InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, dsCellInfo, data);
                                    }
                                    else if (dsCellInfo.SubType == AlfaDataSetColSubType.Link ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.Link ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.CalendarEvent ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.DbFileLink)
                                    {
                                        // Link-like subtypes keep the number as a number but align
                                        // it left next to the image.
                                        InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, dsCellInfo, data);
                                        format.HAlignment = THFlxAlignment.left;
                                        double po = Convert.ToDouble(realDatum);
                                        format.Hidden = false;
                                        format.Locked = true;
                                        xls1.SetCellValue(CurRow, firstColumn + j + 1, po,
                                                          FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                        if (string.IsNullOrWhiteSpace(value.ToString()))
                                        {
                                            xls1.SetCellFormat(CurRow, firstColumn + j + 1,
                                                               FormatsHash.GetOrCreateFormatIndex(ref xls1,
                                                                                                  format));
                                        }
                                    }
                                }
                                else
                                {

                                    double dRealDatum = Convert.ToDouble(realDatum);
                                    format.Hidden = false;
                                    format.Locked = true;
                                    xls1.SetCellValue(CurRow, firstColumn + j + 1, dRealDatum,
                                                      FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                }
                                break;

                            // Plain strings are written without any cell format from this writer.
                            case AlfaValueType.String:
                                xls1.SetCellValue(CurRow, firstColumn + j + 1, value.ToString());
                                break;

                            // A reference is shown by its display text. The row holding the
                            // referenced id is looked up first in the cell's own range and then in
                            // the column's range, and the image GetRefImage builds for that row is
                            // used.
                            case AlfaValueType.Reference:
                                string sheetRefValue = "";
                                if (colInfo != null)
                                {
                                    AlfaDataSetCellInfo cellinfo = dsRow.GetCellInfo(colInfo.ColIndex);
                                    if (cellinfo?.Range != null)
                                    {
                                        int refRow = cellinfo.Range.Rows.IndexOf(((AlfaRefValue)value).Datum);
                                        if (refRow != -1)
                                        {
                                            sheetRefValue = cellinfo.Range.GetRefImage(refRow, " ").Image;
                                        }
                                    }
                                    if (sheetRefValue == "" && colInfo.Range != null)
                                    {
                                        int refRow = colInfo.Range.Rows.IndexOf(((AlfaRefValue)value).Datum);
                                        if (refRow != -1)
                                        {
                                            sheetRefValue = colInfo.Range.GetRefImage(refRow, " ").Image;
                                        }
                                    }
                                }
                                //In the fallback case, we can't give very sensible information to the user; we only stored the
                                //id in the REF_KBE field.  This is also the value that we export here.  Since the user have to import
                                //data to the model, it doesn't feel correct to give him/her the display text anyway.  The actual
                                //display text only have a meaning inside the gui app.
                                if (string.IsNullOrWhiteSpace(sheetRefValue))
                                {
                                    sheetRefValue = ((AlfaRefValue) value).Datum.ToString();
                                }
                                format = GetCellFormat(xls1, dsCellInfo, rowInfo, colInfo, iRow);
                                format.Format = "";
                                format.VAlignment = TVFlxAlignment.top;
                                sheetRefValue = sheetRefValue.Replace("\r\n", "\n");
                                if (sheetRefValue.Contains("\n"))
                                {
                                    format.WrapText = true;
                                }

                                format.Hidden = false;
                                format.Locked = true;

                                xls1.SetCellValue(CurRow, firstColumn + j + 1, sheetRefValue,
                                                  FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                break;

                            // Integers are parsed from their text. A parse failure is logged and
                            // leaves iVal at int.MinValue, which sends the value down the text
                            // path: "42" is written as the number 42 with format 0, while text
                            // that does not parse is written as it stands.
                            case AlfaValueType.Integer:
                                format = GetCellFormat(xls1, dsCellInfo, rowInfo, colInfo, iRow);
                                format.Format = "";
                                format.VAlignment = TVFlxAlignment.top;

                                string sheetIntvalue = value.ToString().Replace("\r\n", "\n");
                                int iVal = int.MinValue;
                                try
                                {
                                    iVal = int.Parse(sheetIntvalue);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteError(LogSubjects.Application,
                                                         "Excel export integer conversion failed " + ex.Message, ex);
                                }

                                // With cell data, link-like subtypes write the integer as
                                // left-aligned text next to the image, and picture subtypes get
                                // only the image.
                                if (dsCellInfo != null && dsCellInfo.Data != string.Empty)
                                {
                                    string data = dsCellInfo.Data.Replace("\r\n", "\n");
                                    if (dsCellInfo.SubType == AlfaDataSetColSubType.Picture ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.Picture)
                                    {
                                        InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, dsCellInfo, data);
                                    }
                                    else if (dsCellInfo.SubType == AlfaDataSetColSubType.Link ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.Link ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.CalendarEvent ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.DbFileLink)
                                    {
                                        format.HAlignment = THFlxAlignment.left;
                                        InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, dsCellInfo, data);
                                        if (sheetIntvalue.Contains("\n"))
                                        {
                                            format.WrapText = true;
                                        }

                                        format.Hidden = false;
                                        format.Locked = true;
                                        xls1.SetCellValue(CurRow, firstColumn + j + 1,
                                                          value.ToString().Replace("\r\n", "\n"),
                                                          FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                        if (string.IsNullOrWhiteSpace(value.ToString()))
                                        {
                                            xls1.SetCellFormat(CurRow, firstColumn + j + 1,
                                                               FormatsHash.GetOrCreateFormatIndex(ref xls1,
                                                                                                  format));
                                        }
                                    }
                                }
                                else
                                {
                                    if (sheetIntvalue.Contains("\n"))
                                    {
                                        format.WrapText = true;
                                    }

                                    format.Hidden = false;
                                    format.Locked = true;
                                    format.Format = "0";
                                    if (iVal != int.MinValue)
                                        xls1.SetCellValue(CurRow, firstColumn + j + 1,iVal, FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    else
                                    {
                                        xls1.SetCellValue(CurRow, firstColumn + j + 1,
                                            value.ToString().Replace("\r\n", "\n"), FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    }
                                    if (string.IsNullOrWhiteSpace(value.ToString()))
                                    {
                                        xls1.SetCellFormat(CurRow, firstColumn + j + 1,
                                                           FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    }
                                }
                                break;

                            default:
                                format = GetCellFormat(xls1, dsCellInfo, rowInfo, colInfo, iRow);

                                //MS and OO both auto-align so that values other than text gets aligned to the right side.
                                //The cell formatting we do right here is doing exactly the right thing, we are just not leting excel do the
                                //right thing.  Unfortunately we can't have it all ways.  If we let excel decide, it will also use this formatting
                                //when we open the excel file in x-stream, which means that by optimizing for excel we break x-stream import...
                                format.Format = "@";
                                format.VAlignment = TVFlxAlignment.top;

                                string sheetValue = value.ToString().Replace("\r\n", "\n");
                                // Here the link-like branch writes the text first and then the
                                // image, while picture subtypes get only the image.
                                if (dsCellInfo != null && dsCellInfo.Data != string.Empty)
                                {
                                    if (dsCellInfo.SubType == AlfaDataSetColSubType.Picture ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.Picture)
                                    {
                                        string data = dsCellInfo.Data.Replace("\r\n", "\n");
                                        InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, dsCellInfo, data);
                                    }
                                    else if (dsCellInfo.SubType == AlfaDataSetColSubType.Link ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.Link ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.CalendarEvent ||
                                                dsCellInfo.SubType == AlfaDataSetColSubType.DbFileLink)
                                    {
                                        format.HAlignment = THFlxAlignment.left;
                                        if (sheetValue.Contains("\n"))
                                        {
                                            format.WrapText = true;
                                        }

                                        format.Hidden = false;
                                        format.Locked = true;
                                        xls1.SetCellValue(CurRow, firstColumn + j + 1,
                                                          value.ToString().Replace("\r\n", "\n"),
                                                          FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                        if (string.IsNullOrWhiteSpace(value.ToString()))
                                        {
                                            xls1.SetCellFormat(CurRow, firstColumn + j + 1,
                                                               FormatsHash.GetOrCreateFormatIndex(ref xls1,
                                                                                                  format));
                                        }

                                        string data = dsCellInfo.Data.Replace("\r\n", "\n");
                                        InsertImageIntoCell(xls1, firstColumn, j, ref colWidths, dsCellInfo, data);
                                    }
                                }
                                else
                                {
                                    if (sheetValue.Contains("\n"))
                                    {
                                        format.WrapText = true;
                                    }

                                    format.Hidden = false;
                                    format.Locked = true;
                                    xls1.SetCellValue(CurRow, firstColumn + j + 1,
                                                      value.ToString().Replace("\r\n", "\n"),
                                                      FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                                    if (string.IsNullOrWhiteSpace(value.ToString()))
                                    {
                                        xls1.SetCellFormat(CurRow, firstColumn + j + 1,
                                                           FormatsHash.GetOrCreateFormatIndex(ref xls1,
                                                                                              format));
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Undefined values still get a styled empty string, so the row's borders
                        // and fill run across every column.
                        format = GetCellFormat(xls1, dsCellInfo, rowInfo, colInfo, iRow);
                        format.Format = "";
                        format.VAlignment = TVFlxAlignment.top;
                        string id = string.Empty;
                        format.Hidden = false;
                        format.Locked = true;
                        xls1.SetCellValue(CurRow, firstColumn + j + 1, id,
                                          FormatsHash.GetOrCreateFormatIndex(ref xls1, format));
                    }

                    // Spans merge from this cell to the right or downward: ColSpan 3 at sheet
                    // column 4 merges columns 4 to 6, and RowSpan 2 on row 10 merges rows 10 and
                    // 11.
                    if ((dsCellInfo?.ColSpan > 1))
                    {
                        xls1.MergeCells(CurRow, firstColumn + j + 1, CurRow, firstColumn + j + dsCellInfo.ColSpan);
                    }

                    if (dsCellInfo?.RowSpan > 1)
                    {
                        xls1.MergeCells(CurRow, firstColumn + j + 1, CurRow + dsCellInfo.RowSpan - 1,
                                        firstColumn + j + 1);
                    }

                    //calculate the width in mm's.  the value used for LEFT is also in mm's, and we will remember the width in case
                    //this cell is the widest.
 
 

                   string actualValue = value.ToString();
                    // The current sheet column width wins when it is larger than the text. The
                    // measured text width is rounded and scaled by 36, so text 50 units wide gives
                    // 1800.
                    int colWidth = xls1.GetColWidth(firstColumn + j + 1);
                    int actualWidth = Convert.ToInt32(Math.Round(GetTextSize(format, actualValue).Width) * 36);
                    int newWidth = colWidth > actualWidth ? colWidth : actualWidth;

                    // Best practise os Microsoft is that the max width should be 255 spaces (each space 7 pixels)
                    // 7 pixels ~ 257 with FlexCel, refer to link https://support.microsoft.com/en-in/help/214123/description-of-the-columns-collection-column-width-and-left-methods-i
                    if (newWidth > 20000) 
                        newWidth = 20000;

                    // colWidths[j] only grows here, so it keeps the widest value seen in that
                    // column across rows.
                    if (colWidths[j] < newWidth)
                    {
                        colWidths[j] = newWidth;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the icon for aImgString, treating a missing cell info as the Picture subtype,
        /// and anchors it at CurRow in sheet column firstColumn + j + 1, scaled to the row height.
        /// It sets colWidths[j] to the bitmap width, replacing whatever width was recorded for that
        /// column. When no icon is found, nothing is added.
        /// </summary>
        private void InsertImageIntoCell(XlsFile xls1, int firstColumn, int j, ref int[] colWidths, AlfaDataSetCellInfo aCellInfo, string aImgString)
        {
            Graphics serviceGraphics = null;
            Image newLegendImage = null;
            TUIImage uiImage = null;
            try
            {
                serviceGraphics = Graphics.FromHwnd(IntPtr.Zero);

                Bitmap bm = null;
                if (aCellInfo == null)
                {
                    bm = GetIcon(_ms, AlfaDataSetColSubType.Picture, aImgString);
                }
                else
                {
                    bm = GetIcon(_ms, aCellInfo.SubType, aImgString);
                }

                if (bm != null)
                {
                    int imageHeight = bm.Height;
                    int imageWidth = bm.Width;
                    int rowHeight = xls1.GetRowHeight(CurRow);
                    // Conversion of twips in column width unit
                    // column width = (12px/height px) in twips (multiple by 20) as this is the height we need
                    double adjustedRate = (int)((double)rowHeight / 15) / (double)imageHeight;
                    colWidths[j] = bm.Width;
                    newLegendImage = bm;

                    int fittingHeight = (int)Math.Round(imageHeight * adjustedRate);
                    int fittingWidth = (int)Math.Round(imageWidth * adjustedRate);

                    TImageProperties props = new TImageProperties(
                        new TClientAnchor(TFlxAnchorType.MoveAndResize, CurRow, 0, firstColumn + j + 1, 0,
                                          fittingHeight, fittingWidth, xls1), string.Empty);
                    uiImage = new TGdipUIImage(newLegendImage, true);
                    xls1.AddImage(uiImage, props);
                }
            }
            finally
            {
                // The finally block runs whether or not an icon was found, and disposes the bitmap
                // and UI image after AddImage has returned.
                if (serviceGraphics != null)
                {
                    serviceGraphics.Dispose();
                }
                if (newLegendImage != null)
                {
                    newLegendImage.Dispose();
                }
                if (uiImage != null)
                {
                    uiImage.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds the effective style of a subrow cell. A level-0 row asks the data set by row
        /// index and ColIndex, and a deeper row searches its own cells for one whose Col equals
        /// iCol. When the data set returns null, a cell info is built from the column's read-only
        /// flag, range, subtype and alignment. Missing font and colors are then filled in from the
        /// row first, then the column or the current scheme.
        /// </summary>
        private static AlfaDataSetCellInfo GetExtendedCellInfoEx(AlfaDataSet ds, AlfaDataSetColInfo aColInfo,
                                                                 AlfaDataSetRow dsRow, int iRow, int iCol)
        {
            AlfaDataSetCellInfo cellInfoEx = new AlfaDataSetCellInfo();

            if (iCol != -1)
            {
                // With no column info, the fresh empty cell info is returned without fonts or
                // colors.
                if (aColInfo == null) return cellInfoEx;

                if (dsRow.Level == 0)
                {
                    cellInfoEx = ds.GetCellInfo(iRow, aColInfo.ColIndex);
                }
                else if ((dsRow.Cells != null) && (dsRow.Cells.Count > 0))
                {
                    // The search stops at the first cell that matches iCol. If none matches, the
                    // fresh default from above stays, so the null fallback below only applies when
                    // the data set's lookup returned null.
                    for (int i = 0; i < dsRow.Values.Count; i++)
                    {
                        AlfaDataSetCellInfo cell = dsRow.Cells[i];
                        if ((cell != null) && (cell.Col == iCol))
                        {
                            cellInfoEx = cell;
                            break;
                        }
                    }
                }

                if (cellInfoEx == null)
                {
                    cellInfoEx = new AlfaDataSetCellInfo()
                    {
                        ReadOnly = aColInfo.ReadOnly,
                        Range = aColInfo.Range,
                        SubType = aColInfo.SubType,
                        Alignment = aColInfo.Alignment
                    };
                }
            }

            AlfaDataSetRowInfo rowInfo = dsRow.RowInfo;

            // A cell font already set is kept; otherwise the row font overrides the column font
            // when both exist.
            if (cellInfoEx.Font == null)
            {
                if ((aColInfo != null))
                {
                    cellInfoEx.Font = aColInfo.TextFont;
                }

                if (rowInfo != null && rowInfo.Font != null)
                {
                    cellInfoEx.Font = rowInfo.Font;
                }
            }

            // Action cells return here, before any color defaults are filled in.
            if (cellInfoEx.SubType == AlfaDataSetColSubType.Action)
            {
                return cellInfoEx;
            }

            if ((cellInfoEx.FgColor == Color.Transparent) && (rowInfo != null) &&
                (rowInfo.FgColor != Color.Transparent))
            {
                cellInfoEx.FgColor = rowInfo.FgColor;
            }

            if ((cellInfoEx.BgColor == Color.Transparent) && (rowInfo != null) &&
                (rowInfo.BgColor != Color.Transparent))
            {
                cellInfoEx.BgColor = rowInfo.BgColor;
            }

            if (cellInfoEx.FgColor == Color.Transparent)
            {
                if (cellInfoEx.DrawAsHeader)
                {
                    if (aColInfo != null)
                    {
                        cellInfoEx.FgColor = aColInfo.FgColor;
                    }
                }
                else
                {
                    cellInfoEx.FgColor = AlfaGuiScheme.CurrentScheme.DSForeColor;
                }
            }

            // Background rows alternate only when the scheme's two background colors differ: even
            // iRow values such as 0 and 2 get DSBackAlterColor1, and odd values such as 1 and 3
            // get DSBackColor1.
            if (cellInfoEx.BgColor == Color.Transparent)
            {
                if (cellInfoEx.DrawAsHeader)
                {
                    if (aColInfo != null)
                    {
                        cellInfoEx.BgColor = aColInfo.BgColor;
                    }
                }
                else if (AlfaGuiScheme.CurrentScheme.DSBackColor1 != AlfaGuiScheme.CurrentScheme.DSBackAlterColor1)
                {
                    cellInfoEx.BgColor = AlfaGuiScheme.CurrentScheme.DSBackAlterColor1;
                    if (Math.IEEERemainder((iRow*1), 2).CompareTo(0) != 0)
                    {
                        cellInfoEx.BgColor = AlfaGuiScheme.CurrentScheme.DSBackColor1;
                    }
                }
            }

            return cellInfoEx;
        }

        /// <summary>
        /// Measures the text already in the cell. A rotated format uses the measured height as the
        /// width, since the text then runs across the column. The result uses the same rounding and
        /// factor 36 as the row widths.
        /// </summary>
        private int GetColWidth(int row, int col, TFlxFormat format, XlsFile xlsFile)
        {
            TRichString colCompString = xlsFile.GetStringFromCell(row, col);

            if (format.Rotation != 0)
            {
                return Convert.ToInt32(Math.Round(GetTextSize(format, colCompString).Height)*36);
            }
            return Convert.ToInt32(Math.Round(GetTextSize(format, colCompString).Width) * 36);
        }

        /// <summary>
        /// Writes one header row for cols and recurses into child columns on the next row. col2 is
        /// the last logical column already used; each column takes as many cells as it has end
        /// columns and merges them. Every sheet column shifts one place for an object-id column and
        /// one for a number column. Example: with a number column only, a leaf column A and a
        /// column B with three end columns put A at sheet column 2 and B merged over columns 3 to
        /// 5.
        /// </summary>
        public void CreateColumnHeaders(XlsFile xlsFile, int level, AlfaDataSetColInfoArray cols, int row, int col2,
                                        int aMinWidth, bool objIdEnabled)
        {
            int col2Start = 0;
            if (objIdEnabled)
            {
                col2Start++;
            }
            if (_bNumberColumn)
            {
                col2Start++;
            }
            AlfaDataSetColInfoArray innerCols = new AlfaDataSetColInfoArray(10);

            for (int i = 0; i < cols.Count; i++)
            {
                AlfaDataSetColInfo curCol = cols[i];
                innerCols.Clear();
                curCol.GetEndColumns(innerCols);
                int maxColSpan = 0;
                if (innerCols.Count > 0)
                {
                    maxColSpan = innerCols.Count - 1;
                }

                string colName = curCol.ShowName;

                int oldCol2 = col2 + 1;
                col2 = oldCol2 + maxColSpan;
                if (col2 != oldCol2)
                {
                    xlsFile.MergeCells(row, col2Start + oldCol2, row, col2Start + col2);
                }

                TFlxFormat formatCol;
                // A spanning header first gets the span format on every cell it covers. Then the
                // header format goes on its last cell, and its value and format on its first cell.
                if (maxColSpan > 0)
                {
                    formatCol = GetHeaderCellColSpanFormat(curCol);
                    formatCol.Locked = true;
                    formatCol.Hidden = false;
                    int headerColSpanFormat = FormatsHash.GetOrCreateFormatIndex(ref xlsFile, formatCol);
                    for (int j = col2Start + oldCol2; j <= col2Start + oldCol2 + maxColSpan; j++)
                    {
                        xlsFile.SetCellFormat(row, j, headerColSpanFormat);
                    }
                }

                formatCol = GetHeaderCellFormat(curCol);
                formatCol.Hidden = false;
                formatCol.Locked = true;
                formatCol.Format = "@";
                int formatHash = FormatsHash.GetOrCreateFormatIndex(ref xlsFile, formatCol);
                xlsFile.SetCellFormat(row, (col2Start + col2), formatHash);
                xlsFile.SetCellValue(row, (col2Start + oldCol2), colName, formatHash);
                // The number-column header cell at col2Start gets the same header format,
                // reapplied for each column.
                if (_bNumberColumn)
                {
                    xlsFile.SetCellFormat(row, col2Start, formatHash);
                }
                // aMinWidth is 0 at the top level, so only child headers set widths here; a
                // measured width below aMinWidth is raised to it.
                if (aMinWidth > 0)
                {
                    int colWidth = GetColWidth(row, col2Start + oldCol2, formatCol, xlsFile);

                    xlsFile.SetColWidth(col2Start + oldCol2, colWidth < aMinWidth ? aMinWidth : colWidth);
                }
                // Child headers go one row down, starting at the parent's first column. Their
                // minimum width is the parent's measured text size divided by its depth, times 36:
                // width 120 at depth 2 gives 2160. A parent without text passes 2800.
                if (curCol.Columns.Count > 0 && curCol.Depth > 1)
                {
                    TRichString RichString = xlsFile.GetStringFromCell(row, col2Start + oldCol2);
                    if (RichString != null && !string.IsNullOrEmpty(RichString.Value))
                    {
                        int divMinWidth = divMinWidth = formatCol.Rotation != 0
                            ? Convert.ToInt32(Math.Round(GetTextSize(formatCol, RichString).Height)/
                                              curCol.Depth*36)
                            : Convert.ToInt32(Math.Round(GetTextSize(formatCol, RichString).Width)/
                                              curCol.Depth*36);
                        
                        int divcol2 = oldCol2 - 1;
                        CreateColumnHeaders(xlsFile, level + 1, curCol.Columns, row + 1, divcol2,
                                            divMinWidth, objIdEnabled);
                    }
                    else
                    {
                        int divcol2 = oldCol2 - 1;
                        CreateColumnHeaders(xlsFile, level + 1, curCol.Columns, row + 1, divcol2,
                                            2800, objIdEnabled);
                    }
                }

                if (!curCol.IsVisible)
                {
                    xlsFile.SetColHidden((col2Start + oldCol2), true);
                }
                // Autofit runs after any explicit width, so its result is the width the column
                // keeps.
                xlsFile.AutofitCol(col2Start + oldCol2, false, 1.1);
            }
        }

        /// <summary>
        /// Adds headers in row 1 to the right of the last used column, one cell per column with no
        /// merging or nesting, and hides invisible columns. DefaultFormat is reloaded from this
        /// workbook first, so the header formats start from it.
        /// </summary>
        public void AppendColumnHeaders(XlsFile xlsFile, AlfaDataSetColInfoArray cols)
        {
            int col2 = xlsFile.ColCount + 1;
            int row = 1;
            DefaultFormat = xlsFile.GetDefaultFormat;
            for (int i = 0; i < cols.Count; i++)
            {
                AlfaDataSetColInfo curCol = cols[i];

                string colName = curCol.ShowName;

                TFlxFormat format = GetHeaderCellFormat(curCol);
                format.Hidden = false;
                format.Locked = true;
                int formatHash = FormatsHash.GetOrCreateFormatIndex(ref xlsFile, format);
                xlsFile.SetCellFormat(row, col2, formatHash);
                xlsFile.SetCellValue(row, col2, colName, formatHash);
                if (!curCol.IsVisible)
                {
                    xlsFile.SetColHidden(col2, true);
                }
                col2++;
            }
        }

        /// <summary>
        /// Measures text with the GDI+ Graphics created by Initialize; Size20 divided by 20 gives
        /// the point size. Initialize must have run, and EndDocument must not yet have disposed the
        /// Graphics.
        /// </summary>
        public SizeF GetTextSize(TFlxFormat format, TRichString stringFromCell)
        {
            Font f = new Font(format.Font.Name, format.Font.Size20/20F);
            SizeF size2 = _serviceGraphics.MeasureString(stringFromCell.Value, f);
            f.Dispose();
            return size2;
        }

        public SizeF GetTextSize(TFlxFormat format, string stringFromCell)
        {
            Font f = new Font(format.Font.Name, format.Font.Size20 / 20F);
            SizeF size2 = _serviceGraphics.MeasureString(stringFromCell, f);
            f.Dispose();
            return size2;
        }


        /// <summary>
        /// Builds a cell format from a clone of DefaultFormat. A cell info alone decides colors and
        /// font and adds bold on sum rows; without one, the column style is applied and the row
        /// style over it. A font color left transparent becomes index 1, the sum column is bolded,
        /// all borders become light gray hairlines, and the cell is unlocked; most callers set
        /// Locked back to true.
        /// </summary>
        public TFlxFormat GetCellFormat(XlsFile xlsFile, AlfaDataSetCellInfo cellInfo, AlfaDataSetRowInfo rowInfo, 
            AlfaDataSetColInfo colInfo, int iRow)
        {
            TFlxFormat format = (TFlxFormat) DefaultFormat.Clone();
            // The font color starts transparent, so the check below can tell whether any style
            // source set one.
            format.Font.Color = _transparentExcelColor;

            if (cellInfo != null)
            {
                format = GetFormatFromCellInfo(cellInfo,format);
                
                if (DataSet.IsSumRow(iRow))
                {
                    format.Font.Style |= TFlxFontStyles.Bold;
                }
            }
            else
            {
                format = GetFormatFromCollInfo(colInfo, format);
                format = GetFormatFromRowInfo(rowInfo, format);
            }

            if (format.Font.Color == TExcelColor.FromArgb(Color.Transparent.ToArgb()))
                format.Font.Color = TExcelColor.FromIndex(1);
            
            if (DataSet.Info.SumCol >=0 && colInfo.ColIndex == DataSet.Info.SumCol)
            {
                format.Font.Style |= TFlxFontStyles.Bold;
            }
            format.Borders.SetAllBorders(TFlxBorderStyle.Hair, TExcelColor.FromArgb(Color.LightGray.ToArgb()));
            format.Locked = false;

            return format;
        }
        #endregion

        /// <summary>
        /// Writes each ExcelDataSet to its own sheet in order, named after the data set and hidden
        /// when Visible is false. A data set without columns leaves its sheet empty but still moves
        /// on to the next sheet. Errors are logged rather than thrown, and the finally block still
        /// writes custom properties, activates defaultSheetName if one is given, and saves the
        /// file.
        /// </summary>
        public void WriteDataSet(string aFileName, ExcelDataSetArray excelDataSetArray, 
            Dictionary<string, string> customFileProperties, string defaultSheetName = "")
        {
            XlsFile xls1 = _xls;

            try
            {
                StartDocumentNew(excelDataSetArray.Count);

                foreach (ExcelDataSet exportDataSet in excelDataSetArray)
                {
                    AlfaDataSet ds = exportDataSet.ds;
                    // The sheet written is the one reached by the advance at the end of the
                    // previous pass, starting with sheet 1.
                    xls1.SheetName = ds.Name;

                    if (exportDataSet.Visible == false)
                    {
                        xls1.SheetVisible = TXlsSheetVisible.Hidden;
                    }

                    AlfaDataSet aDataSet = ds; 
                    // Only top-level rows are written, as in WriteTable.
                    AlfaDataSetRowArray groups = new AlfaDataSetRowArray();
                    for (int i = 0; i < aDataSet.Count; i++)
                    {
                        if (aDataSet[i].Level == 0)
                        {
                            groups.Add(aDataSet[i]);
                        }
                    }

                    DataSet = aDataSet;

                    int firstColumn = 0;

                    TFlxFormat format = (TFlxFormat)DefaultFormat.Clone();

                    if ((DataSet.Columns.Count == 0) ||
                        ((DataSet.Info != null) && (ds.Info.GetEndColumns().Count == 0)))
                    {
                        // Moves on only while a later sheet exists; on the last sheet it stays
                        // where it is.
                        if (xls1.ActiveSheet < xls1.SheetCount)
                        {
                            xls1.ActiveSheet += 1;
                        }
                        continue;
                    }

                    AlfaDataSetInfo info = DataSet.Info;

                    if (info == null)
                    {
                        throw new Exception(
                            Tr.Translate(
                                "An error occurred with the generation of the Excel file because the AlfaDataSetInfo was not set."));
                    }

                    _bNumberColumn = info.ShowRowNumbers;

                    CurRow = xls1.RowCount + 1;

                    if (_bNumberColumn)
                    {
                        xls1.SetCellValue(CurRow, firstColumn + 1, "Nr.");
                        SetFormat(CurRow, firstColumn + 1, true, false);
                    }

                    // Object-id columns are not used here, so headers shift only for the number
                    // column.
                    CreateColumnHeaders(xls1, 0, info.Columns, CurRow, 0, 0, false);

                    if (exportDataSet.DataValidation)
                    {
                        // The hidden reference sheet is appended after all data sheets, so the
                        // advance below still reaches the next data sheet.
                        CreateDataValidations(ref xls1, info.Columns);
                    }

                    CreateXlsRows(ref xls1, DataSet, groups, firstColumn, ref format, _bNumberColumn);

                    if (xls1.ActiveSheet < xls1.SheetCount)
                    {
                        xls1.ActiveSheet += 1;
                    }
                }

                EndDocument(excelDataSetArray.Count);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Application,
                                     "Excel export failed " + ex.Message, ex);
            }
            finally
            {
                if (xls1 != null)
                {
                    if (customFileProperties != null)
                    {
                        //Free Properties: 2...9 
                        int index = 2;
                        // Each key becomes a text property with its value, numbered from 2 upward
                        // in the dictionary's enumeration order.
                        foreach (string customProperty in customFileProperties?.Keys)
                        {
                            xls1.DocumentProperties.SetCustomProperty(customProperty, TDocumentCustomPropertyType.Text,
                                                                      customFileProperties[customProperty], index++);
                        }
                    }

                    //Sets the chosen sheet to be active, given that it is not hidden
                    if (!string.IsNullOrWhiteSpace(defaultSheetName))
                    {
                        xls1.ActiveSheetByName = defaultSheetName;
                    }
                    xls1.Save(aFileName);
                    if (!string.IsNullOrEmpty(_errors))
                    {
                        throw new Exception(_errors);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the workbook like StartDocument, but with exactly numberOfSheets sheets, no
        /// summary or ExportDefinition sheet, and sheet 1 active. WriteDataSet renames each sheet
        /// afterwards.
        /// </summary>
        public XlsFile StartDocumentNew(int numberOfSheets)
        {
            int iSheetNumber = numberOfSheets;

            _iconUrls.Clear();

            XlsFile xls1 = _xls;
            xls1.NewFile(iSheetNumber);

            xls1.ActiveSheet = 1;
            xls1.SheetName = "Export";

            InitColorHash(xls1);

            DefaultFormat = xls1.GetDefaultFormat;

            Initialize();

            if (_renderSettings.ExportType == AlfaExportType.Html)
            {
                InsertDocumentHeader(numberOfSheets);
                if (_caption != "")
                {
                    xls1.SetCellValue(xls1.RowCount + 1, numberOfSheets, _caption);
                    if (_subCaption != "")
                    {
                        xls1.SetCellValue(xls1.RowCount + 1, numberOfSheets, _subCaption);
                    }
                }
            }

            xls1.ActiveSheet = 1;

            return xls1;
        }

        /// <summary>
        /// Copies the cell's font name and style, foreground and background into format. The fill
        /// becomes solid only for a background that is not transparent and not palette index 57 or
        /// 24; otherwise the pattern stays None.
        /// </summary>
        private TFlxFormat GetFormatFromCellInfo(AlfaDataSetCellInfo cellInfo, TFlxFormat format)
        {
            if (cellInfo != null)
            {
                if (cellInfo.Font != null)
                {
                    format.Font.Name = cellInfo.Font.Name;
                    // Only the listed style values are mapped, and Underline maps to no style; any
                    // other value leaves the incoming style.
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
                        case FontStyle.Underline:
                            format.Font.Style = TFlxFontStyles.None;
                            break;
                    }
                }
                format.Font.Color = TExcelColor.FromArgb(cellInfo.FgColor.ToArgb());
                format.FillPattern.FgColor = TExcelColor.FromArgb(cellInfo.BgColor.ToArgb());
                format.FillPattern.Pattern = TFlxPatternStyle.None;
                //I removed the Icon:Delete from this list, as the icon doesn't exist anymore.
                //It was probably there to knock bakground colors so deleted rows in diff color, still used somewhere.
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
        /// Applies the row's font, colors and fill the same way as GetFormatFromCellInfo, except
        /// that Bold with Italic has no case here and leaves the incoming style.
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
                    }
                }
                format.Font.Color = TExcelColor.FromArgb(rowInfo.FgColor.ToArgb());
                format.FillPattern.FgColor = TExcelColor.FromArgb(rowInfo.BgColor.ToArgb());
                format.FillPattern.Pattern = TFlxPatternStyle.None;
                //I removed the Icon:Delete from this list, as the icon doesn't exist anymore.
                //It was probably there to knock bakground colors so deleted rows in diff color, still used somewhere.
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
        /// Same mapping for the column's text font and colors. GetCellFormat applies it before the
        /// row style, so a row's colors replace the column's.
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
                    }
                    
                }
                format.Font.Color = TExcelColor.FromArgb(colInfo.FgColor.ToArgb());
                format.FillPattern.FgColor = TExcelColor.FromArgb(colInfo.BgColor.ToArgb());
                format.FillPattern.Pattern = TFlxPatternStyle.None;
                //I removed the Icon:Delete from this list, as the icon doesn't exist anymore.
                //It was probably there to knock bakground colors so deleted rows in diff color, still used somewhere.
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
        /// Starts from a solid-filled default with transparent colors and applies the column's font
        /// name, colors, caption alignment and orientation. It then replaces a transparent font
        /// color with index 1 and a transparent fill with the scheme header background, and adds
        /// thin index-1 borders on all four sides.
        /// </summary>
        private TFlxFormat GetHeaderCellFormat(AlfaDataSetColInfo colInfo)
        {
            TFlxFormat format;
            TFlxFormat formatCol;
            InitFlxFormat(out formatCol, out format);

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
                    case HorizontalAlignment.Center:
                        format.HAlignment = THFlxAlignment.center;
                        break;
                    case HorizontalAlignment.Left:
                        format.HAlignment = THFlxAlignment.left;
                        break;
                    case HorizontalAlignment.Right:
                        format.HAlignment = THFlxAlignment.right;
                        break;
                }
                // RightToLeft rotates 180 degrees and TopToBottom 90; LeftToRight and BottomToTop
                // both stay unrotated.
                switch (colInfo.CaptionOrientation)
                {
                    case TextOrientation.RightToLeft:
                        format.Rotation = (180);
                        break;
                    case TextOrientation.TopToBottom:
                        format.Rotation = (90);
                        break;
                    case TextOrientation.LeftToRight:
                        format.Rotation = (0);
                        break;
                    case TextOrientation.BottomToTop:
                        format.Rotation = (0);
                        break;
                }
                format.VAlignment = TVFlxAlignment.center;
            }
            formatCol = format;

            if (formatCol.Font.Color == _transparentExcelColor)
                formatCol.Font.Color = TExcelColor.FromIndex(1);
            if (formatCol.FillPattern.FgColor == _transparentExcelColor)
                formatCol.FillPattern.FgColor =
                    TExcelColor.FromArgb(AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1.ToArgb());
            formatCol.Borders.Bottom.Color = TExcelColor.FromIndex(1);
            formatCol.Borders.Bottom.Style = TFlxBorderStyle.Thin;
            formatCol.Borders.Left.Color = TExcelColor.FromIndex(1);
            formatCol.Borders.Left.Style = TFlxBorderStyle.Thin;
            formatCol.Borders.Right.Color = TExcelColor.FromIndex(1);
            formatCol.Borders.Right.Style = TFlxBorderStyle.Thin;
            formatCol.Borders.Top.Color = TExcelColor.FromIndex(1);
            formatCol.Borders.Top.Style = TFlxBorderStyle.Thin;

            return formatCol;
        }

        /// <summary>
        /// Format for the cells under a spanning header: centered, font color forced to index 1,
        /// the same fill fallback, and thin borders set only on top and bottom.
        /// </summary>
        private TFlxFormat GetHeaderCellColSpanFormat(AlfaDataSetColInfo colInfo)
        {
            TFlxFormat format;
            TFlxFormat formatCol;
            InitFlxFormat(out formatCol, out format);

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
                formatCol.FillPattern.FgColor =
                    TExcelColor.FromArgb(AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1.ToArgb());
            formatCol.Borders.Bottom.Color = TExcelColor.FromIndex(1);
            formatCol.Borders.Bottom.Style = TFlxBorderStyle.Thin;
            formatCol.Borders.Top.Color = TExcelColor.FromIndex(1);
            formatCol.Borders.Top.Style = TFlxBorderStyle.Thin;

            return formatCol;
        }

        /// <summary>
        /// Both outputs are clones of DefaultFormat with a solid fill and transparent colors.
        /// Transparent marks the values the header builders replace when the column gives none.
        /// </summary>
        private void InitFlxFormat(out TFlxFormat formatCol, out TFlxFormat format)
        {
            formatCol = (TFlxFormat) DefaultFormat.Clone();
            formatCol.FillPattern.Pattern = TFlxPatternStyle.Solid;

            format = (TFlxFormat) DefaultFormat.Clone();
            format.FillPattern.Pattern = TFlxPatternStyle.Solid;

            formatCol.Font.Color = _transparentExcelColor;
            format.Font.Color = _transparentExcelColor;
            formatCol.FillPattern.FgColor = _transparentExcelColor;
            format.FillPattern.FgColor = _transparentExcelColor;
        }

        #endregion

        #region Classes

        /// <summary>
        /// Maps colors to the workbook's nearest palette index and caches the result. -1 means no
        /// index: a null workbook, an empty color, or a lookup that threw. Failures are not cached,
        /// so a later call tries again. The cache is keyed by color only and is not cleared when a
        /// new document starts.
        /// </summary>
        protected class ColorToIndexHash
        {
            private readonly Hashtable _colorToIndexTable = new Hashtable();

            public int GetOrCreateColorIndex(XlsFile aXlsFile, Color aColor)
            {
                if (aXlsFile == null)
                    return -1;

                if (aColor.IsEmpty)
                    return -1;

                if (_colorToIndexTable.ContainsKey(aColor))
                {
                    return (int) _colorToIndexTable[aColor];
                }

                try
                {
                    int newIndex = aXlsFile.NearestColorIndex(aColor);
                    _colorToIndexTable.Add(aColor, newIndex);
                    return newIndex;
                }
                catch (Exception)
                {
                }

                return -1;
            }
        }

        /// <summary>
        /// Registers a format with the workbook through AddFormat and returns the index to assign
        /// to cells; it keeps no state of its own.
        /// </summary>
        protected class FormatHash
        {
            public int GetOrCreateFormatIndex(ref XlsFile aXlsFile, TFlxFormat aFormat)
            {
                return aXlsFile.AddFormat(aFormat);
            }
        }

        #endregion
    }
}
