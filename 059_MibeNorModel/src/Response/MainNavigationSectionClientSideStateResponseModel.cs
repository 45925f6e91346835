/*
 * Carries the navigation section's client-side state as a response part.
 */
namespace MibeNor.Model.Response
{
    public class MainNavigationSectionClientSideStateResponseModel : ResponseModelPart
    {
        public MainNavigationSectionClientSideState ClientSideState { get; set; }
    }
}
