using MibeNor.Model.Response.TorlafenControlModels.Attributes;

namespace MibeNor.Model.Response.TorlafenControlModels
{
    /// <summary>
    /// Container control marked only by its "FlowPanel" type string.
    /// </summary>
    public class FlowPanelModel : ContainerControlModel
    {      
        public FlowPanelModel()
        {
            controlModelType = "FlowPanel";
        }
    }
}
