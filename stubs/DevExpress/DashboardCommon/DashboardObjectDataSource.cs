// Stand-in for DevExpress.DashboardCommon.DashboardObjectDataSource (not served by NuGet): a named
// data source whose data the application supplies at run time.
namespace DevExpress.DashboardCommon
{
    public class DashboardObjectDataSource : IDashboardDataSource
    {
        public DashboardObjectDataSource(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The key that the dashboard items use to refer to this source; given when the dashboard
        /// is loaded or first saved.
        /// </summary>
        internal string ComponentName { get; set; }
    }
}
