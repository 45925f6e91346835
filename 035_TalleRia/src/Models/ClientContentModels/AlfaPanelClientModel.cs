/*
 * Panel model typed "panel" that holds an array of child control models, unset by default.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaPanelClientModel : AlfaControlClientModelBase
    {
        public AlfaPanelClientModel()
        {
            Type = "panel";
        }

        public AlfaControlClientModelBase[] Controls { get; set; }
    }
}
