/*
 * Response part carrying the available dashboards as ID and name records, set once through the
 * constructor.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.DevExpressDashboard
{
    public class DevExpressDashboardGetAvailableDashboardsInfoResponseModel : ResponseModelPart
    {
        public IEnumerable<DevExpressDashboardInfo> AvailableDashboards { get; }

        public DevExpressDashboardGetAvailableDashboardsInfoResponseModel(
            IEnumerable<DevExpressDashboardInfo> availableDashboards)
        {
            // Keeps the passed sequence reference without copying or enumerating it.
            AvailableDashboards = availableDashboards;
        }
    }
}
