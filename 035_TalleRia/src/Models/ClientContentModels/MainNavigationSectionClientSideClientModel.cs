/*
 * Carries a navigation section state from the imported model namespace as control data.
 */
using MibeNor.Model;

namespace TalleRia.Models.ClientContentModels
{
    public class MainNavigationSectionClientSideClientModel : ControlDataBaseClientModel
    {
        public MainNavigationSectionClientSideState State { get; set; }
    }
}
