/*
 * Control model whose only content is its type tag, ClearFloating.
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public class ClearFloatingModel : AlfaControlModelBase
    {
        public ClearFloatingModel()
        {
            controlModelType = "ClearFloating";
        }
    }
}
