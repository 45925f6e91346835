/*
 * Control model carrying an href and a navigation target string.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaNavigateUrlClientModel : AlfaControlClientModelBase
    {
        public string Href { get; set; }

        public string NavigateTo { get; set; }
    }
}
