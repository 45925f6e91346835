/*
 * Accordion control model with a child control list that starts empty, optional accordion options,
 * and the type tag "Accordion".
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaAccordionControlClientModel : AlfaControlClientModelBase
    {
        public List<AlfaControlClientModelBase> controls { get; set; } = new List<AlfaControlClientModelBase>();

        public DxAccordionControlClientModel? Options { get; set; }

        public AlfaAccordionControlClientModel()
        {
            this.Type = "Accordion";
        }
    }
}
