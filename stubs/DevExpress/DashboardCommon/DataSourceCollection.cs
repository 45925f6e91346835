// Stand-in for DevExpress.DashboardCommon.DataSourceCollection (not served by NuGet): the data
// sources of a dashboard, in order.
using System.Collections.ObjectModel;

namespace DevExpress.DashboardCommon
{
    public class DataSourceCollection : Collection<IDashboardDataSource>
    {
    }
}
