// Stand-in for DevExpress.DashboardWeb.DashboardStorageBase (not served by NuGet): a dashboard storage
// whose subclass lists, loads and saves dashboard XML.
using System.Collections.Generic;
using System.Xml.Linq;

namespace DevExpress.DashboardWeb
{
    public abstract class DashboardStorageBase
    {
        protected abstract IEnumerable<string> GetAvailableDashboardsID();

        protected abstract XDocument LoadDashboard(string dashboardID);

        protected abstract void SaveDashboard(string dashboardID, XDocument dashboard, bool createNew);

        internal IEnumerable<string> AvailableDashboardsID() => GetAvailableDashboardsID();

        internal XDocument Load(string dashboardID) => LoadDashboard(dashboardID);

        internal void Save(string dashboardID, XDocument dashboard, bool createNew) => SaveDashboard(dashboardID, dashboard, createNew);
    }
}
