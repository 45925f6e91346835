/*
 * Writes tabular data to Excel workbook files through two engines: AlfaExcelExport uses FlexCel
 * and AlfaExcelExportSyncfusion uses Syncfusion XlsIO. Each class offers a delegate-driven export,
 * which pulls cells from a callback by zero-based row and column, and a dataset export, which
 * writes one sheet per dataset and formats each value by its AlfaValueType. In the delegate export
 * a non-empty view summary adds a second sheet of captions and values. Failed checks set Error and
 * return false instead of throwing, and the file is saved only after every sheet is filled.
 * Carriage return-line feed pairs become bare line feeds before text is written.
 */
using System;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using AlfaCore;
using QuanoLix;
using System.IO;
using Syncfusion.Calculate;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;

namespace PrideRen.Excel
{
	/// <summary>
	/// Supplies the value for one cell; rows and columns are zero-based, and the exporters add one
	/// for the sheet.
	/// </summary>
	public delegate object GetExcelCellData(int aRow, int aCol);

	/// <summary>
	/// Keeps one FlexCel XlsFile for its lifetime; each Export call starts a new file in it, so an
	/// instance builds one workbook at a time.
	/// </summary>
	public class AlfaExcelExport
	{
		private XlsFile xls = new XlsFile(true);
		private GetExcelCellData dataProvider = null;
		private int rowCount = 0;
		private int colCount = 0;
		/// <summary>
		/// One-based sheet row last written; both export loops update it, and it keeps the final
		/// row after a call.
		/// </summary>
		protected int curRow = 0;

		/// <summary>
		/// Message of the last failed delegate export; a later successful call does not clear it.
		/// </summary>
		private string error = "";

		public AlfaExcelExport()
		{
		}

		/// <summary>
		/// The counts bound the cells requested from DataProvider.
		/// </summary>
		public AlfaExcelExport(int aRowCount, int aColCount)
		{
			rowCount = aRowCount;
			colCount = aColCount;
		}

		/// <summary>
		/// A null or empty dataset, or one with more than 250 columns or more than 64000 rows,
		/// throws PrideRenException with a translated message.
		/// </summary>
		public static void CheckDataSet(AlfaDataSet aDS)
		{
			if (AlfaDataSet.IsNullOrEmpty(aDS))
			{
				throw new PrideRenException(Tr.Translate("Data set is empty."));
			}

			if (aDS.Columns.Count > 250 || aDS.Count > 64000)
			{
				throw new PrideRenException(Tr.Translate("Your dataset is too large to be exported to MS Excel."));
			}
		}

		public int RowCount
		{
			get
			{
				return rowCount;
			}
			set
			{
				if (value != rowCount)
				{
					rowCount = value;
				}
			}
		}
		public int ColCount
		{
			get
			{
				return colCount;
			}
			set
			{
				if (value != colCount)
				{
					colCount = value;
				}
			}
		}
		public string Error
		{
			get
			{
				return error;
			}
		}
		public GetExcelCellData DataProvider
		{
			get
			{
				return dataProvider;
			}
			set
			{
				dataProvider = value;
			}
		}

		public bool Export(string fileName, bool bShow)
		{
			return Export(fileName, bShow, null);
		}

		/// <summary>
		/// Needs a non-empty file name, a data provider and non-zero row and column counts; a
		/// missing one sets Error and returns false before the workbook is touched.
		/// </summary>
		public bool Export(string fileName, bool bShow, AlfaViewSummary aViewSummary)
		{
			if (fileName == "")
			{
				error = Tr.Translate("File name not provided");
				return false;
			}
			if (dataProvider == null)
			{
				error = Tr.Translate("You have to provide a delegate for the data provider.");
				return false;
			}
			
			if (rowCount == 0 || colCount == 0)
			{
				error = Tr.Translate("Either the row count or the column count is 0.");
				return false;
			}

			// A second sheet is created only for a non-empty summary; ExportViewSummary later
			// fills it as the last sheet.
			int workSheetCnt = 1;
			if (aViewSummary != null && !aViewSummary.IsEmpty)
			{
				workSheetCnt++;
			}               
			   
			xls.NewFile(workSheetCnt);
			// FlexCel sheet indexes are one-based, so the data goes to the first sheet.
			xls.ActiveSheet = 1;

			for (int r = 0; r < rowCount; r++)
			{
				curRow = r + 1;
				int curCol = 0;
				for (int c = 0; c < colCount; c++)
				{
					curCol = c + 1;
					object oField = dataProvider(r, c);
					// Only string values are written as text; any other object, null included,
					// produces an empty cell. For example "a\r\nb" is stored as "a\nb".
					if (oField is string)
					{
						string vField = ((string)oField).Replace("\r\n", "\n");
						xls.SetCellValue(curRow, curCol, vField);
					}
					else
					{
						string strValue = string.Empty;
						xls.SetCellValue(curRow, curCol, strValue);
					}
				}
			}

			if (aViewSummary != null && !aViewSummary.IsEmpty)
			{
				ExportViewSummary(xls, aViewSummary);
			}

			xls?.Save(fileName);

			return true;
		}              

		private void ExportViewSummary(XlsFile xls, AlfaViewSummary aViewSummary)
		{
			// With a summary present SheetCount is 2, so the summary goes to the sheet after the
			// data sheet.
			xls.ActiveSheet = xls.SheetCount;
			xls.SheetName = Tr.Translate("Filter Summary");
			
			#region Caption adding
			AlfaViewSummaryItemArray items = aViewSummary.GetAllItems();			
			xls.SetCellValue(1, 1, Tr.Translate("Caption"));
			xls.SetCellValue(1, 2, Tr.Translate("Value"));
			#endregion Caption adding

			for (var i = 0; i < items.Count; i++)
			{
				AlfaViewSummaryItem item = items[i];
				// Row 1 holds the headings, so item 0 lands on row 2.
				int n = i + 2;
				// A non-empty item is written as a caption spanning both columns. A normal item
				// takes caption and value. An "&nbsp" caption puts only the value in the merged
				// row.
				if (!item.IsEmpty)
				{															
					xls.MergeCells(n, 1, n, 2);
					xls.SetCellValue(n, 1, Tr.TranslateMM(item.Caption));
				}
				else if (item.Caption != "&nbsp")
				{					
					xls.SetCellValue(n, 1, Tr.TranslateMM(item.Caption));
					xls.SetCellValue(n, 2, item.Value);					
				}
				else
				{
					xls.MergeCells(n, 1, n, 2);
					xls.SetCellValue(n, 1, item.Value);					
				}
			}
		}

		/// <summary>
		/// Wraps a single dataset so it gets the same one-sheet-per-dataset handling.
		/// </summary>
		public bool Export(string fileName, AlfaDataSet ds, bool bShow)
		{
			AlfaDataSetArray dss = new AlfaDataSetArray();
			dss.Add(ds);
			return Export(fileName, dss, bShow);
		}

		public bool Export(string fileName, AlfaDataSetArray dss, bool bShow)
		{
			if (fileName == "")
			{
				error = Tr.Translate("File name not provided");
				return false;
			}

			// Sheet i+1 receives dataset i. No header row is written here, so dataset row r lands
			// on sheet row r+1.
			xls.NewFile(dss.Count);
			for (int i = 0; i < dss.Count; i++)
			{
				AlfaDataSet ds = dss[i];
				ds.CreateDefaultInfo();
				// Sheet columns follow the GetEndColumns list; each entry's ColIndex picks the
				// matching value from the row.
				AlfaDataSetColInfoArray columns = ds.Info.GetEndColumns();
				xls.ActiveSheet = i + 1;
				for (int r = 0; r < ds.Count; r++)
				{
					curRow = r + 1;
					int curCol = 0;
					AlfaDataSetRow row = ds[r];
					for (int c = 0; c < columns.Count; c++)
					{
						curCol = c + 1;
						AlfaDataSetColInfo col = columns[c];
						AlfaValue value = row[col.ColIndex];

						if (value.Defined())
						{
							switch (value.Type)
							{
								case AlfaValueType.Date:
								case AlfaValueType.DateTime:
								case AlfaValueType.Timestamp:
									// Date types are written as DateTime, not as text.
									DateTime dValue = (DateTime)value.Datum;
									xls.SetCellValue(curRow, curCol, dValue);
									break;
								case AlfaValueType.Percent:
								case AlfaValueType.Color:
								case AlfaValueType.Text:
								case AlfaValueType.Url:
									string sValue = value.ToTranslatedString().Replace("\r\n", "\n");
									xls.SetCellValue(curRow, curCol, sValue);
									break;
								case AlfaValueType.Real:
									// Rounds through a two-decimal string: 3.14159 becomes "3.14"
									// and then 3.14, so at most two decimals are stored.
									double rValue = Convert.ToDouble(((AlfaRealValue)value).Datum.ToString("N2"));
									xls.SetCellValue(curRow, curCol, rValue);
									break;
								case AlfaValueType.Boolean:
									string bValue = string.Empty;
									// A non-zero byte datum gives "X"; zero gives an empty cell.
									if ((byte)value.Datum > 0)
									{
										bValue = "X";
									}                                    
									xls.SetCellValue(curRow, curCol, bValue);
									break;
								default:
									xls.SetCellValue(curRow, curCol, value.ToString().Replace("\r\n", "\n"));
									break;
							}
						}
						else
						{
							// Undefined values still write an empty string, so every cell of the
							// row is set.
							string sValue = string.Empty;
							xls.SetCellValue(curRow, curCol, sValue);
						}
					}
				}
			}
			xls?.Save(fileName);
			return true;
		}		
	}

	/// <summary>
	/// Syncfusion counterpart of the exports; each call creates and disposes its own ExcelEngine,
	/// so no workbook state is kept between calls.
	/// </summary>
	public class AlfaExcelExportSyncfusion
	{
		public string Error {get; private set;}

		/// <summary>
		/// A whitespace-only file name is rejected too, and any non-null provider object is written
		/// through ToString. A summary sheet is added when the item list has at least one entry.
		/// </summary>
		public bool Export(string fileName, Func<int, int, object> dataProvider, int rowCount, int colCount, AlfaViewSummaryItemArray aViewSummaryItems = null)
		{
			if (String.IsNullOrWhiteSpace(fileName))
			{
				Error = Tr.Translate("File name not provided");
				return false;
			}

			if (dataProvider == null)
			{
				Error = Tr.Translate("You have to provide a delegate for the data provider.");
				return false;
			}

			if (rowCount == 0 || colCount == 0)
			{
				Error = Tr.Translate("Either the row count or the column count is 0.");
				return false;
			}
			using var excelEngine = new ExcelEngine();
			IApplication xls = excelEngine.Excel;

			// Sheets exist before writing: data goes to Worksheets[0] and the summary to
			// Worksheets[1].
			CreateWorkSheets(xls, aViewSummaryItems);
			ExportData(xls, dataProvider, rowCount, colCount);

			if (HasViewSummary(aViewSummaryItems))
			{
				ExportViewSummary(xls, aViewSummaryItems);
			}
			
			SaveToFile(fileName, xls);
			return true;
		}

		private static void SaveToFile(string fileName, IApplication xls)
		{
			xls.Save(fileName);
		}

		private static bool HasViewSummary(AlfaViewSummaryItemArray aViewSummaryItems)
		{
			return (aViewSummaryItems != null && aViewSummaryItems.Count > 0);
		}

		private void ExportData(IApplication xls, Func<int, int, object> dataProvider, int rowCount, int colCount)
		{
			IWorksheet sheet = xls.Worksheets[0];

			for (int iRow = 0; iRow < rowCount; iRow++)
			{
				for (int iCol = 0; iCol < colCount; iCol++)
				{
					ExportSingleCell(sheet, iRow, iCol, dataProvider);
				}
			}
		}

		private void ExportSingleCell(IWorksheet sheet, int iRow, int iCol, Func<int, int, object> dataProvider)
		{
			object data = dataProvider(iRow, iCol);
			// Null becomes an empty string; other objects use ToString with line breaks reduced to
			// bare line feeds.
			var sData = data == null ? string.Empty : data.ToString().Replace("\r\n", "\n");
			ExportSingleCell(sheet, iRow, iCol, sData);
		}

		private void ExportSingleCell(IWorksheet sheet, int iRow, int iCol, object value)
		{
			// Text that parses as a double is assigned through Value2 and all other text through
			// Text. Sheet indexes are one-based, hence the +1 on both coordinates.
			string sData = Convert.ToString(value);

			if (Double.TryParse(sData, out _))
				sheet[iRow + 1, iCol + 1].Value2 = sData;
			else				
				sheet[iRow + 1 ,iCol + 1].Text = sData;			
		}

		private void CreateWorkSheets(IApplication xls, AlfaViewSummaryItemArray items)
		{
			int workSheets = HasViewSummary(items) ? 2 : 1;
			CreateWorkSheets(xls, workSheets);
		}

		private void CreateWorkSheets(IApplication xls, int workSheetsCount)
		{
			xls.Workbooks.Create(workSheetsCount);
		}		

		private void ExportViewSummary(IApplication xls, AlfaViewSummaryItemArray items)
		{
			// Worksheets is zero-based, so index 1 is the second sheet CreateWorkSheets made for
			// the summary.
			IWorksheet sheet = xls.Worksheets[1];
			sheet.Name = Tr.Translate("Filter Summary");
			

			     
			#region Caption adding

			
			sheet[1, 1].Text = Tr.Translate("Caption");
			sheet[1, 2].Text = Tr.Translate("Value");
			
			#endregion Caption adding

			for (var i = 0; i < items.Count; i++)
			{
				AlfaViewSummaryItem item = items[i];
				// ExportSingleCell adds one more, so with n = i + 1 item 0 lands on sheet row 2
				// under the headings; the Merge range uses n + 1 directly for the same row.
				int n = i + 1;
				if (!item.IsEmpty)
				{                    
					sheet[n + 1, 1, n + 1, 2].Merge(true);
					ExportSingleCell(sheet, n, 0, Tr.TranslateMM(item.Caption));
				}
				else if (item.Caption != "&nbsp")
				{
					ExportSingleCell(sheet, n, 0, Tr.TranslateMM(item.Caption));
					ExportSingleCell(sheet, n, 1, item.Value);					
				}
				else
				{
					sheet[n + 1, 1, n + 1, 2].Merge(true);
					ExportSingleCell(sheet, n, 0, item.Value);					
				}
			}
        }

        public bool Export(string fileName, AlfaDataSet ds, bool bShow)
		{
			AlfaDataSetArray dss = new AlfaDataSetArray();
			dss.Add(ds);
			return Export(fileName, dss);
		}

		public bool Export(string fileName, AlfaDataSetArray dss)
		{
			if (string.IsNullOrWhiteSpace(fileName))
			{
				Error = Tr.Translate("File name not provided");
				return false;
			}
           
			using var excelEngine = new ExcelEngine();
			IApplication xls = excelEngine.Excel;

			// Sheet i receives dataset i.
			CreateWorkSheets(xls, dss.Count);

			for (int i = 0; i < dss.Count; i++)
			{
				AlfaDataSet ds = dss[i];
				ds.CreateDefaultInfo();
				AlfaDataSetColInfoArray columns = ds.Info.GetEndColumns();

				IWorksheet sheet = xls.Worksheets[i];
                // Row 1 of each sheet holds the column ShowName captions.
                for (int c = 0; c < columns.Count; c++)
				{
					AlfaDataSetColInfo col = columns[c];
					ExportSingleCell(sheet, 0, c, col.ShowName);
				}

				for (int r = 0; r < ds.Count; r++)
				{
					AlfaDataSetRow row = ds[r];
					for (int c = 0; c < columns.Count; c++)
					{
						HandleSingleCell(c, r, columns, row, sheet);
					}
				}
			}
			SaveToFile(fileName, xls);

			return true;
		}		

		private void HandleSingleCell(int iCol, int iRow, AlfaDataSetColInfoArray columns, AlfaDataSetRow aRow, IWorksheet activeSheet)
		{
			AlfaDataSetColInfo col = columns[iCol];
			AlfaValue value = aRow[col.ColIndex];
			// n = iRow + 1 skips the caption row and ExportSingleCell adds the one-based offset,
			// so dataset row 0, column 0 lands in sheet cell (2, 1).
			int n = iRow + 1;
			int m = iCol;

			if (value.Defined())
			{
				switch (value.Type)
				{
					case AlfaValueType.Date:
					case AlfaValueType.DateTime:
					case AlfaValueType.Timestamp:
					{
						DateTime dValue = (DateTime)value.Datum;
						// Dates skip ExportSingleCell and go straight to Value2 as DateTime; the
						// +1 on both indexes repeats the offset ExportSingleCell would add.
						activeSheet[n + 1, m + 1].Value2 = dValue;
					}
					break;
					case AlfaValueType.Percent:
					case AlfaValueType.Color:
					case AlfaValueType.Text:
					case AlfaValueType.Url:
					{
						string sValue = value.ToTranslatedString().Replace("\r\n", "\n");
						ExportSingleCell(activeSheet, n, m, sValue);
					}
					break;
					case AlfaValueType.Real:
					{
						double rValue;
						double oRValueToStr = ((AlfaRealValue)value).Datum;
							// Rounded through a two-decimal string as in the FlexCel export, then
							// passed as a double that ExportSingleCell turns back into text and,
							// since it parses, assigns through Value2.
							rValue = Convert.ToDouble(oRValueToStr.ToString("N2"));
						ExportSingleCell(activeSheet, n, m, rValue);

					}
					break;
					case AlfaValueType.Boolean:
					{
						string bValue = string.Empty;
						if ((byte)value.Datum > 0)
						{
							bValue = "X";
						}
						ExportSingleCell(activeSheet, n, m, bValue);

					}
					break;
					default:
					{
						string strVal = value.ToString().Replace("\r\n", "\n");
						ExportSingleCell(activeSheet, n, m, strVal);
					}
					break;
				}
			}
			else
			{
				ExportSingleCell(activeSheet, n, m , string.Empty);
			}
		}
	}
}
