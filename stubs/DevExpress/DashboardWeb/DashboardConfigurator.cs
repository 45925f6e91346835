// Stand-in for DevExpress.DashboardWeb.DashboardConfigurator (not served by NuGet): the dashboard
// storage and the data handlers of the application.
namespace DevExpress.DashboardWeb
{
    public class DashboardConfigurator
    {
        public static DashboardConfigurator Default { get; } = new DashboardConfigurator();

        public DashboardStorageBase DashboardStorage { get; private set; }

        public event DataLoadingWebEventHandler DataLoading;

        public event CustomParametersWebEventHandler CustomParameters;

        public void SetDashboardStorage(DashboardStorageBase storage)
        {
            DashboardStorage = storage;
        }
    }
}
