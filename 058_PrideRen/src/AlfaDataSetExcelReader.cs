using System;
using System.IO;
using QuanoLix;
using AlfaCore;
using FlexCel.Core;
using FlexCel.XlsAdapter;

namespace PrideRen
{
    /// <summary>
    /// Reads the first sheet of a workbook into a data set of the model source: the row
    /// ColHeaderRow (1-based) names the columns, every later row becomes one data set row, with
    /// the values as strings (date cells keep their shown text, the date in the cell's Tag). The
    /// extensions' AlfaDataSetExcelReaderEx reads several sheets the same way.
    /// </summary>
    public class AlfaDataSetExcelReader
    {
        private readonly AlfaModelSource ms;
        private readonly XlsFile xls = new XlsFile(true);

        public AlfaDataSetExcelReader(AlfaModelSource aMS, string aFileName)
        {
            ms = aMS;
            xls.Open(aFileName);
        }

        public AlfaDataSetExcelReader(AlfaModelSource aMS, Stream aStream)
        {
            ms = aMS;
            xls.Open(aStream);
        }

        /// <summary>The sheet row (1-based) that holds the column names; 1 unless set.</summary>
        public int ColHeaderRow { get; set; } = 1;

        public AlfaDataSet ReadXls()
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.ModelSource = ms;
            // Empty header cells are skipped, so each column keeps the sheet column it came from.
            AlfaIntArray sheetCols = new AlfaIntArray();
            for (int col = 1; col <= xls.ColCount; col++)
            {
                string columnName = xls.GetCellValue(ColHeaderRow, col)?.ToString();
                if (!string.IsNullOrEmpty(columnName))
                {
                    ds.AddColumn(columnName, AlfaValueType.String, false);
                    sheetCols.Add(col);
                }
            }
            if (sheetCols.Count == 0)
                return ds;
            for (int row = ColHeaderRow + 1; row <= xls.RowCount; row++)
            {
                AlfaDataSetRow dsRow = ds.AddEmptyRow();
                for (int index = 0; index < sheetCols.Count; index++)
                {
                    int col = sheetCols[index];
                    string str = xls.GetStringFromCell(row, col).ToString();
                    if (string.IsNullOrWhiteSpace(str))
                        continue;
                    dsRow.Values[index].Set(str.Replace("\n", "\r\n"));
                    if (TFlxNumberFormat.HasDate(xls.GetCellVisibleFormatDef(row, col).Format))
                        dsRow.CreateCellInfo(index).Tag = DateTime.FromOADate(Convert.ToDouble(xls.GetCellValue(row, col)));
                }
            }
            return ds;
        }
    }
}
