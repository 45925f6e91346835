// Stand-in for DevExpress.XtraPivotGrid.PivotDrillDownDataSource (not served by NuGet): the source rows
// behind one pivot cell, as a DataTable view with each row's index in the bound list.
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace DevExpress.XtraPivotGrid
{
    public class PivotDrillDownDataSource : ITypedList
    {
        private readonly DataTable _table;
        private readonly IList<int> _listSourceRowIndexes;

        public PivotDrillDownDataSource(DataTable table, IList<int> listSourceRowIndexes)
        {
            _table = table ?? new DataTable();
            _listSourceRowIndexes = listSourceRowIndexes ?? new List<int>();
        }

        public int RowCount => _table.Rows.Count;

        public PivotDrillDownDataRow this[int index] => new PivotDrillDownDataRow(_table.Rows[index], _listSourceRowIndexes[index]);

        public object GetValue(int rowIndex, string fieldName)
        {
            return _table.Rows[rowIndex][fieldName];
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return ((ITypedList)_table.DefaultView).GetItemProperties(listAccessors);
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return _table.TableName;
        }
    }

    public class PivotDrillDownDataRow
    {
        private readonly DataRow _row;

        internal PivotDrillDownDataRow(DataRow row, int listSourceRowIndex)
        {
            _row = row;
            ListSourceRowIndex = listSourceRowIndex;
        }

        public int ListSourceRowIndex { get; }

        public object this[string fieldName] => _row[fieldName];
    }
}
