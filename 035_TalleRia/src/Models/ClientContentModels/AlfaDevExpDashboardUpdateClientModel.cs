/*
 * Control data naming a command and the presentation object container it targets.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaDevExpDashboardUpdateClientModel : ControlDataBaseClientModel
    {
        public string Command { get; set; }

        public string PresentationObjectContainerID { get; set; }
    }
}
