
/*
 * Container control model whose constructor tags it with type "FlowPanel".
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public class FlowPanelModel : ContainerControlModel
    {      
        public FlowPanelModel()
        {
            controlModelType = "FlowPanel";
        }
    }
}
