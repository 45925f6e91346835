/*
 * Loads worksheets from an Excel workbook through FlexCel into AlfaDataSet objects, with row 1
 * taken as the header and each later row becoming one dataset row. All three read methods follow
 * the same path: select a sheet on the shared xls workbook, call BuildDs to make one String column
 * per non-blank header cell, then call ImportRow for each data row. BuildDs and ImportRow read
 * whichever sheet is active, so a sheet must be selected before they run.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using QuanoLix;
using AlfaCore;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core
{
    public class AlfaDataSetExcelReaderEx
    {
        private string _fileName = string.Empty;
        public XlsFile xls = new XlsFile(true);
        /// <summary>
        /// Header row index in FlexCel's 1-based numbering; data rows start at the row after it.
        /// </summary>
        private int _colHeaderRow = 1;
        /// <summary>
        /// The workbook is opened only when the file exists; for a missing path nothing is opened
        /// and xls keeps the state it was constructed with.
        /// </summary>
        public AlfaDataSetExcelReaderEx(string fileName)
        {
            _fileName = fileName;
            var fInfo = new FileInfo(_fileName);
            if (fInfo.Exists)
                xls.Open(_fileName);
        }

        public AlfaDataSetExcelReaderEx(Stream stream)
        {
            xls.Open(stream);
        }

        public AlfaDataSet ReadXls(string sheetName)
        {
            if (!string.IsNullOrWhiteSpace(sheetName))
                xls.ActiveSheetByName = sheetName;
            // Built after the sheet switch because BuildDs reads its header from the active sheet.
            AlfaDataSet ds = BuildDs();
            if (!string.IsNullOrWhiteSpace(sheetName))
            {
                ds.Name = sheetName;
            }
            int rows = this.xls.RowCount;
            int startRow = _colHeaderRow + 1;
            int numCols = ds.Columns.Count;
            // Runs from the first data row through RowCount inclusive, so with RowCount 5 rows 2
            // to 5 are imported, four rows.
            for (int row = startRow; row <= rows; row++)
            {
                ImportRow(ds, row, numCols);
            }
            return ds;
        }
        public AlfaDataSetArray ReadXls(string[] sheetNames)
        {
            AlfaDataSetArray dsArray = new AlfaDataSetArray();
            // Returns an empty array at once when the IsNullOrEmpty check on the names holds, so
            // no sheet is touched.
            if (sheetNames.IsNullOrEmpty())
                return dsArray;
            foreach (string sheetName in sheetNames)
            {
                xls.ActiveSheetByName = sheetName;
                AlfaDataSet ds = BuildDs();
                ds.Name = sheetName;
                int rows = this.xls.RowCount;
                int startRow = _colHeaderRow + 1;
                int numCols = ds.Columns.Count;
                for (int row = startRow; row <= rows; row++)
                {
                    ImportRow(ds, row, numCols);
                }
                dsArray.Add(ds);
            }
            return dsArray;
        }
        public AlfaDataSetArray ReadAllXls()
        {
            AlfaDataSetArray dsArray = new AlfaDataSetArray();
            // FlexCel sheet indices are 1-based, hence the loop from 1 through SheetCount
            // inclusive.
            for (int num = 1; num <= xls.SheetCount; num++)
            {
                xls.ActiveSheet = num;
                AlfaDataSet ds = BuildDs();
                ds.Name = xls.ActiveSheetByName;
                int rows = this.xls.RowCount;
                int startRow = _colHeaderRow + 1;
                int numCols = ds.Columns.Count;
                for (int row = startRow; row <= rows; row++)
                {
                    ImportRow(ds, row, numCols);
                }
                dsArray.Add(ds);
            }
            return dsArray;
        }
         private void ImportRow(AlfaDataSet ds, int row, int columns)
    {
      // With no header columns no row is added at all.
      if (columns == 0)
        return;
      // The row is added before any cell is read, so a data row whose cells are all blank still
      // yields an empty dataset row.
      AlfaDataSetRow emptyRow = ds.AddEmptyRow();
      // Dataset values are 0-based while FlexCel columns are 1-based, hence index + 1 on every
      // cell access.
      for (int index = 0; index < columns; ++index)
      {
        // Any exception for a cell is swallowed and the loop moves to the next column; if the date
        // step throws, the string already set for that cell stays in place.
        try
        {
          string str = xls.GetStringFromCell(row, index + 1).ToString();
          if (!string.IsNullOrWhiteSpace(str))
          {
            //Replace endofline
            str = str.Replace("\n", "\r\n");
            // The text form of the cell is always stored, even for dates.
            emptyRow.Values[index].Set(str);
            // For a cell whose visible format contains a date, the raw numeric value is read as an
            // OLE Automation date and kept as a DateTime in the cell info Tag.
            if (TFlxNumberFormat.HasDate(xls.GetCellVisibleFormatDef(row, index + 1).Format))
            {
              DateTime dateTime = DateTime.FromOADate((double) this.xls.GetCellValue(row, index + 1));
              emptyRow.CreateCellInfo(index).Tag = dateTime;
            }
          }
        }
        catch (Exception)
        {
        }
      }
    }
    private AlfaDataSet BuildDs()
    {
            AlfaDataSet ds = new AlfaDataSet(); 
            int row = _colHeaderRow; 
            // Every header cell becomes a String column without type detection; blank header cells
            // add no column.
            for (int col = 1; col <= xls.ColCount; col++)
            { 
                string columnName = xls.GetCellValue(row, col)?.ToString(); 
                if (!string.IsNullOrEmpty(columnName)) 
                    ds.AddColumn(columnName, AlfaValueType.String, false); 
            } 
            return ds;
        }
     public static void GetCellValue(string value)
     {
     }
   }
}
