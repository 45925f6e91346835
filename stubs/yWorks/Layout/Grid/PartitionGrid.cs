// Stand-in for yFiles' yWorks.Layout.Grid.PartitionGrid (not served by NuGet): rows and columns with their insets.
using System.Collections.Generic;
using System.Linq;

namespace yWorks.Layout.Grid
{
    public class PartitionGrid
    {
        public static readonly object PartitionGridDpKey = "yWorks.Layout.Grid.PartitionGrid.PartitionGridDpKey";

        private readonly List<RowDescriptor> rows = new List<RowDescriptor>();
        private readonly List<ColumnDescriptor> columns = new List<ColumnDescriptor>();

        public PartitionGrid()
        {
        }

        public PartitionGrid(int rowCount, int columnCount)
        {
            for (int i = 0; i < rowCount; i++)
            {
                AddRow();
            }
            for (int i = 0; i < columnCount; i++)
            {
                AddColumn();
            }
        }

        public IEnumerable<RowDescriptor> Rows => rows.ToList();

        public IEnumerable<ColumnDescriptor> Columns => columns.ToList();

        public RowDescriptor AddRow()
        {
            var r = new RowDescriptor(rows.Count);
            rows.Add(r);
            return r;
        }

        public ColumnDescriptor AddColumn()
        {
            var c = new ColumnDescriptor(columns.Count);
            columns.Add(c);
            return c;
        }

        public RowDescriptor GetRow(int index) => rows[index];

        public ColumnDescriptor GetColumn(int index) => columns[index];
    }
}
