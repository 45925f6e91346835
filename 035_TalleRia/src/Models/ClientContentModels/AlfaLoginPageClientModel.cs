/*
 * Login page model typed "login", with a child control list that starts empty and optional varName
 * and eData strings.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaLoginPageClientModel : AlfaControlClientModelBase
    {
        public List<AlfaControlClientModelBase> controls { get; set; } = new List<AlfaControlClientModelBase>();

        public AlfaLoginPageClientModel()
        {
            Type = "login";
        }

        public string? varName { get; set; }

        public string? eData { get; set; }
    }
}
