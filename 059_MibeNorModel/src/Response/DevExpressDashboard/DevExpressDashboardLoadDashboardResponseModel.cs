/*
 * Response part carrying a dashboard's serialized content as a string, assigned in the constructor
 * and read-only afterwards.
 */
namespace MibeNor.Model.Response.DevExpressDashboard
{
    public class DevExpressDashboardLoadDashboardResponseModel : ResponseModelPart
    {
        public DevExpressDashboardLoadDashboardResponseModel(string serializedDashboardContent)
        {
            SerializedDashboardContent = serializedDashboardContent;
        }

        public string SerializedDashboardContent { get; }
    }
}
