using System.Collections.Generic;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// One spreadsheet row as read for an import: its row id in the export data set, the
    /// operation asked for it, its cell values per template detail, and whether a cell failed
    /// to read.
    /// </summary>
    public class ExcelDataRow
    {
        public int RowId { get; set; }
        public string Operation { get; set; }
        public bool HasError { get; set; }
        public List<ExcelDataRowValue> RowValues { get; set; } = new List<ExcelDataRowValue>();
    }
}
