// Stand-in for DevExpress.DashboardCommon.IDashboardDataSource (not served by NuGet): a data source
// of a dashboard, known by its name.
namespace DevExpress.DashboardCommon
{
    public interface IDashboardDataSource
    {
        string Name { get; }
    }
}
