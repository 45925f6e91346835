/*
 * Reads one worksheet of an Excel file into an AlfaDataSet of text columns, with FlexCel in
 * AlfaExcelImport and Syncfusion XlsIO in AlfaExcelImportSyncfusion. Row 1 supplies the column
 * names and each later row becomes a dataset row, with line feeds widened back to carriage
 * return-line feed pairs. The FlexCel reader keeps its file afterwards, so Width, Height and the
 * cell lookups work on the last file read.
 */
using System;
using System.IO;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using AlfaCore;
using QuanoLix;
using Syncfusion.XlsIO;
using Syncfusion.Calculate;

namespace PrideRen.Excel
{
	public class AlfaExcelImport
	{
		private XlsFile xls = new XlsFile(false);
		private AlfaDataSet ds = new AlfaDataSet();
		private int colHeaderRow = 1;
		
		public AlfaExcelImport()
		{
		}

		/// <summary>
		/// Each call replaces both the file and the dataset. A missing file is not opened, so the
		/// fresh XlsFile is read as it stands.
		/// </summary>
		public AlfaDataSet ReadDataSet(string aFileName)
		{   
			xls = new XlsFile(false);
			ds = new AlfaDataSet();
			if (new System.IO.FileInfo(aFileName).Exists)        
				xls.Open(aFileName);            
            
			BuildDS();

			int count = xls.RowCount;
			int first = colHeaderRow + 1;

			for (int i = first; i <= count; i++)
			{
				ImportRow(i, ds.Columns.Count);
			}
			return ds;
		}

		private void ImportRow(int row, int columns)
		{
			// A row whose first cell is null adds no dataset row.
			var isNonEmptyRow = xls.GetCellValue(row, 1) != null;

			if (!isNonEmptyRow)
				return;
		
			AlfaDataSetRow newRow = ds.AddEmptyRow();

			for (int j = 0; j < columns; j++)
			{
				// A failure on one cell is swallowed, leaving that value unset while the rest of
				// the row is still read.
				try
				{
					object cell = xls.GetCellValue(row, j + 1);
                      
					if(cell == null)
						continue;

					string sVal = cell.ToString();
					sVal = sVal.Replace("\n", "\r\n");
					newRow.Values[j].Set(sVal);
                   }            
				catch  { }
			}
		}  

        private void BuildDS()
		{
			int row = colHeaderRow;
			int count = xls.ColCount;

			// Header cells that are null or empty add no column.
			for (int i = 1; i <= count; i++)
			{
				object cell = xls.GetCellValue(row, i);
				if (cell == null)
					continue;

				string cellAsString = cell.ToString();

				if (!string.IsNullOrEmpty(cellAsString))
					ds.AddColumn(cellAsString, AlfaValueType.Text, false);
			}
		}
		
		public int Width
		{
			get
			{
				if (xls != null)
				{
					return xls.ColCount;
				}
				return 0;
			}

		}
		public int Height
		{
			get
			{
				if (xls != null)
				{
					return xls.RowCount;
				}
				return 0;
			}
		}

		/// <summary>
		/// Takes column first but passes row first to FlexCel; both are one-based.
		/// </summary>
		public Object GetValue(int aCol, int aRow)
		{
			if (xls != null)
			{
				return xls.GetCellValue(aRow, aCol);
			}
			return null;
		}

		public string GetValueAsString(int aCol, int aRow)
		{
			if (xls != null)
			{
				return xls.GetCellValue(aRow, aCol)?.ToString() ?? "";
			}
			return "";
		}
	}

	public class AlfaExcelImportSyncfusion
	{
		private const int colHeaderRow = 1;
		public AlfaDataSet ReadDataSet(string aFileName)
		{
			using var excelEngine = new ExcelEngine();
			var xls = excelEngine.Excel;
			// A missing file throws FileNotFoundException instead of being read as an empty
			// workbook.
			if (File.Exists(aFileName))
			{
				xls.Workbooks.OpenReadOnly(aFileName);
			}
			else
			{
				throw new FileNotFoundException(Tr.Translate("File not found"), aFileName) ;
			}
			
			var sheet = xls.ActiveSheet ?? xls.Worksheets[0];
			var ds = new AlfaDataSet();
			BuildDS(ds, sheet);

			int count = sheet.Rows.Length;
			int first = colHeaderRow + 1;
			int length = ds.Columns.Count;

			// Every row up to Rows.Length adds a dataset row, blank ones included.
			for (int i = first; i <= count; i++)
			{
				ImportRow(i, length, sheet, ds);
			}
			return ds;
		}

		private static void ImportRow(int row, int columns, IWorksheet sheet, AlfaDataSet ds)
		{
			AlfaDataSetRow newRow = ds.AddEmptyRow();

			for (int j = 1; j <= columns; j++)
			{
				// Cells are one-based while dataset values are zero-based, hence j - 1.
				var cell = ((ICalcData)sheet).GetValueRowCol(row, j);
			

				if (cell == null)
					continue;

				string sVal = cell.ToString();
				sVal = sVal.Replace("\n", "\r\n");
				newRow.Values[j - 1].Set(sVal);
			}
		}
		private void BuildDS(AlfaDataSet ds, IWorksheet sheet)
		{
			int row = colHeaderRow;
			int count = sheet.Columns.Length;

			for (int i = 1; i <= count; i++)
			{
				var cell = ((ICalcData)sheet).GetValueRowCol(row ,i);
				
				if (cell == null)
					continue;

				string cellAsString = cell.ToString();

				if (!string.IsNullOrEmpty(cellAsString))
					ds.AddColumn(cellAsString, AlfaValueType.Text, false);
			}
		}
	}
}
