// Stand-in for Syncfusion XlsIO's WorksheetImpl (not served by NuGet): a worksheet held by ClosedXML.
using System;
using System.Linq;
using ClosedXML.Excel;
using Syncfusion.Calculate;

namespace Syncfusion.XlsIO.Implementation
{
    public class WorksheetImpl : IWorksheet, ICalcData
    {
        private readonly IXLWorksheet sheet;

        internal WorksheetImpl(IXLWorksheet sheet)
        {
            this.sheet = sheet;
        }

        public string Name
        {
            get => sheet.Name;
            set => sheet.Name = value;
        }

        public IRange this[int row, int column] => new RangeImpl(sheet.Cell(row, column));

        public IRange this[int row, int column, int lastRow, int lastColumn] => new RangeImpl(sheet.Range(row, column, lastRow, lastColumn));

        /// <summary>
        /// Each entry here, and in Columns, is one cell at column 1 (Columns: row 1), not the whole
        /// row or column XlsIO gives.
        /// </summary>
        public IRange[] Rows
        {
            get
            {
                int last = sheet.LastRowUsed()?.RowNumber() ?? 0;
                return Enumerable.Range(1, last).Select(r => (IRange)new RangeImpl(sheet.Cell(r, 1))).ToArray();
            }
        }

        public IRange[] Columns
        {
            get
            {
                int last = sheet.LastColumnUsed()?.ColumnNumber() ?? 0;
                return Enumerable.Range(1, last).Select(c => (IRange)new RangeImpl(sheet.Cell(1, c))).ToArray();
            }
        }

        public object GetValueRowCol(int row, int col)
        {
            return RangeImpl.ValueOf(sheet.Cell(row, col));
        }

        public void SetValueRowCol(object value, int row, int col)
        {
            new RangeImpl(sheet.Cell(row, col)).Value2 = value;
        }
    }
}
