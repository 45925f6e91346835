// Stand-in for small DevExpress.XtraPivotGrid enums (not served by NuGet).
namespace DevExpress.XtraPivotGrid
{
    public enum PivotArea
    {
        RowArea,
        ColumnArea,
        FilterArea,
        DataArea
    }

    public enum PivotGridValueType
    {
        Value,
        Total,
        GrandTotal,
        CustomTotal
    }

    public enum PivotChartDataProvideMode
    {
        ProvideLastLevelData,
        UseCustomSettings
    }

    public enum PivotChartFieldValuesProvideMode
    {
        Default,
        Value,
        DisplayText
    }

    public enum OLAPDataProvider
    {
        Default,
        Adomd,
        OleDb,
        Xmla
    }
}
