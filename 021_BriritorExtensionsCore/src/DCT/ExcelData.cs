/*
 * Holds ExcelDataRow items in a list created empty on construction, plus an EmptyCellsCount field
 * that nothing here updates.
 */
using System.Collections.Generic;

#nullable enable

namespace Briritor.Extensions.Core.DCT
{
    public class ExcelData
    {
        public List<ExcelDataRow> Rows;
        public int EmptyCellsCount;

        public ExcelData()
        {
            Rows = new List<ExcelDataRow>();
        }
    }
}
