// Stand-in for DevExpress.Web.ASPxPivotGrid.PivotGridField (not served by NuGet): a data column placed
// in an area of the pivot grid.
using DevExpress.XtraPivotGrid;

namespace DevExpress.Web.ASPxPivotGrid
{
    public class PivotGridField
    {
        public string FieldName { get; set; }

        public PivotArea Area { get; set; }

        public bool Visible { get; set; }

        public string DrillDownColumnName => FieldName;
    }
}
