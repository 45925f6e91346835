/*
 * Logo model with big and small logo paths, button options and a partner flag held as a string.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaProductLogoClientModel : AlfaControlClientModelBase
    {
        public string BigLogoPath { get; set; }

        public string SmallLogoPath { get; set; }

        public DxButtonClientModel ButtonOptions { get; set; }

        public string IsPartner { get; set; }
    }
}
