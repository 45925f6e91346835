using System.Collections.Generic;
using System.Linq;
using AlfaCore;

namespace PrideRen.PresentationDataSet
{
    /// <summary>
    /// A simple in-memory table of data set rows and columns, filled by
    /// AlfaDataWorkbench.CreateOrApplyFilters (AddRows, ColumnsNames, AddColumns).
    /// </summary>
    public class AlfaDataSetImplementation
    {
        private readonly List<AlfaDataSetColumn> columns = new List<AlfaDataSetColumn>();
        private readonly AlfaDataSetRowArray rows = new AlfaDataSetRowArray();

        public AlfaDataSetImplementation()
        {
        }

        public AlfaDataSetImplementation(IEnumerable<AlfaDataSetColumn> aColumns)
        {
            if (aColumns != null)
                AddColumns(aColumns.ToArray());
        }

        public IReadOnlyList<AlfaDataSetColumn> Columns => columns;

        public AlfaDataSetRowArray Rows => rows;

        /// <summary>The names of the columns, in the order they were added.</summary>
        public IEnumerable<string> ColumnsNames => columns.Select(c => c.Name);

        /// <summary>Appends the given rows; null rows are skipped.</summary>
        public void AddRows(IEnumerable<AlfaDataSetRow> aRows)
        {
            if (aRows == null)
                return;

            foreach (AlfaDataSetRow row in aRows)
            {
                if (row != null)
                    rows.Add(row);
            }
        }

        /// <summary>Appends the given columns; a column whose name already exists is not added twice.</summary>
        public void AddColumns(params AlfaDataSetColumn[] aColumns)
        {
            if (aColumns == null)
                return;

            foreach (AlfaDataSetColumn column in aColumns)
            {
                if (column != null && !columns.Any(c => c.Name == column.Name))
                    columns.Add(column);
            }
        }
    }
}
