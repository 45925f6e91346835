/*
 * Response part carrying a dashboard ID, set once in the constructor and read-only afterwards.
 */
namespace MibeNor.Model.Response.DevExpressDashboard
{
    public class DevExpressDashboardAddDashboardResponseModel : ResponseModelPart
    {
        public DevExpressDashboardAddDashboardResponseModel(string dashboardID)
        {
            DashboardID = dashboardID;
        }

        public string DashboardID { get; }
    }
}
