using MibeNor.Model.Response;

namespace PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;

/// <summary>
/// Maps a control to the identifier used in the presentation model hierarchy.
/// </summary>
internal static class AlfaControlPresentationModelExtensions
{
    public static string GetModelId(this AlfaControl ctrl)
    {
        // use the presentation object control ID, not the TorlafenControl ID -- they can be different, and the former is the one
        // that is used in the model hierarchy
        return ctrl.PresentationObject?.Id ?? ctrl.Id;
    }
}
