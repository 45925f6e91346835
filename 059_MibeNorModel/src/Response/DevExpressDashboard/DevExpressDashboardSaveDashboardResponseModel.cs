/*
 * Response part with no members beyond those inherited from ResponseModelPart.
 */
namespace MibeNor.Model.Response.DevExpressDashboard
{
    public class DevExpressDashboardSaveDashboardResponseModel : ResponseModelPart
    {
    }
}
