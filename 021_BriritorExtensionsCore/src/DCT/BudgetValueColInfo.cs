using System;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// A budget bucket column of the sheet: the bucket's year (and date for a monthly bucket),
    /// whether the template and the sheet have the column, its sheet index and caption.
    /// </summary>
    public class BudgetValueColInfo
    {
        public int Year { get; set; }

        public DateTime DateValue { get; set; }

        public string ColumnName { get; set; }

        public int excelColIndex { get; set; } = -1;

        public bool hasDCTColumn { get; set; }

        public bool hasExcelColumn { get; set; }
    }
}
