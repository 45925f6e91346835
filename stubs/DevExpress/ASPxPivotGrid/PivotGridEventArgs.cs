// Stand-in for the DevExpress.Web.ASPxPivotGrid event arguments (not served by NuGet).
using System;
using System.Web.UI;
using DevExpress.XtraPivotGrid;

namespace DevExpress.Web.ASPxPivotGrid
{
    public class PivotFieldEventArgs : EventArgs
    {
        public PivotFieldEventArgs(PivotGridField field)
        {
            Field = field;
        }

        public PivotGridField Field { get; }
    }

    public class PivotFieldPropertyChangedEventArgs : PivotFieldEventArgs
    {
        public PivotFieldPropertyChangedEventArgs(PivotGridField field) : base(field)
        {
        }
    }

    public class PivotQueryExceptionEventArgs : EventArgs
    {
        public PivotQueryExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public class PivotHtmlFieldValuePreparedEventArgs : EventArgs
    {
        public bool IsColumn { get; set; }

        public PivotGridValueType ValueType { get; set; }

        public object Value { get; set; }

        public int FieldIndex { get; set; }
    }

    public class PivotGridCellTemplateItem
    {
        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }

        public string Text { get; set; }
    }

    public class PivotGridCellTemplateContainer : Control, INamingContainer
    {
        public PivotGridCellTemplateContainer(PivotGridCellTemplateItem item)
        {
            Item = item;
        }

        public PivotGridCellTemplateItem Item { get; }
    }
}
