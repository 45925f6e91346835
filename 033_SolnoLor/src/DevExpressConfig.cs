/*
 * Configures the dashboard component at startup: dashboard requests get read-only session access,
 * the component is initialized statically, storage goes through
 * DevExpressDashboardStorageProvider, and that provider handles data loading and custom
 * parameters. Start and completion are logged.
 */
using QuanoLix;
using SolnoLor.Code;
using SolnoLor.DevExpressDashboard;
using DevExpress.DashboardWeb;
using System.Web.SessionState;

namespace SolnoLor
{
    public static class DevExpressConfig 
    {
        public static void ConfigureDevExpressDashboards()
        {
            LogHelper.WriteInfo(LogSubjects.System, "DEVEXPD ConfigureDevExpressDashboards started.");

            DashboardBootstrapper.SessionState = SessionStateBehavior.ReadOnly;
            ASPxDashboard.StaticInitialize();

            //init DevExpress storage
            DashboardConfigurator.Default.SetDashboardStorage(new DevExpressDashboardStorageProvider());
            DashboardConfigurator.Default.DataLoading += DevExpressDashboardStorageProvider.OnDataLoading;
            DashboardConfigurator.Default.CustomParameters += DevExpressDashboardStorageProvider.OnCustomParametersByCall;

            LogHelper.WriteInfo(LogSubjects.System, "DEVEXPD ConfigureDevExpressDashboards completed."); 
        }
    }
}
