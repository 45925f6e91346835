// Stand-in for DevExpress.DashboardWeb.WorkingMode (not served by NuGet).
namespace DevExpress.DashboardWeb
{
    public enum WorkingMode
    {
        Designer,
        ViewerOnly
    }
}
