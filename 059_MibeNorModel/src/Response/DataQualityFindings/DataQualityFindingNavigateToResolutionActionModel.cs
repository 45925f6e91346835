/*
 * Action subclass that adds no members to the finding action base.
 */
namespace MibeNor.Model.Response.DataQualityFindings
{
    public class DataQualityFindingNavigateToResolutionActionModel : DataQualityFindingActionModelBase
    {
    }
}
