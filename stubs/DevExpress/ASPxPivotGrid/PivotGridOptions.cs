// Stand-in for the DevExpress.Web.ASPxPivotGrid option and style groups (not served by NuGet): the
// settings the page gives the pivot grid.
using DevExpress.XtraPivotGrid;

namespace DevExpress.Web.ASPxPivotGrid
{
    public enum PivotScrollingMode
    {
        Standard,
        Virtual
    }

    public class PivotGridWebOptionsView
    {
        public bool ShowDataHeaders { get; set; } = true;
        public ScrollBarMode VerticalScrollBarMode { get; set; }
        public PivotScrollingMode VerticalScrollingMode { get; set; }
        public ScrollBarMode HorizontalScrollBarMode { get; set; }
        public PivotScrollingMode HorizontalScrollingMode { get; set; }
        public bool ShowColumnTotals { get; set; } = true;
        public bool ShowRowTotals { get; set; } = true;
        public bool ShowColumnGrandTotals { get; set; } = true;
        public bool ShowRowGrandTotals { get; set; } = true;
    }

    public class PivotGridWebOptionsPager
    {
        public bool AlwaysShowPager { get; set; }
        public bool EnableAdaptivity { get; set; }
        public int RowsPerPage { get; set; } = 10;
    }

    public class PivotGridWebOptionsChartDataSource
    {
        public PivotChartDataProvideMode DataProvideMode { get; set; }
        public bool ProvideColumnTotals { get; set; }
        public bool ProvideRowTotals { get; set; }
        public PivotChartFieldValuesProvideMode FieldValuesProvideMode { get; set; }
    }

    public class PivotGridClientSideEvents
    {
        public string EndCallback { get; set; }
        public string CellDblClick { get; set; }
    }

    public class PivotGridStyles
    {
        public CssStyle AreaStyle { get; } = new CssStyle();
        public CssStyle FieldValueStyle { get; } = new CssStyle();
        public CssStyle RowAreaStyle { get; } = new CssStyle();
        public CssStyle TotalCellStyle { get; } = new CssStyle();
        public CssStyle GrandTotalCellStyle { get; } = new CssStyle();
        public CssStyle HeaderStyle { get; } = new CssStyle();
        public CssStyle FilterItemStyle { get; } = new CssStyle();
        public CssStyle CellStyle { get; } = new CssStyle();
    }
}
