
namespace MibeNor.Model.Response;

/// <summary>
/// Response fragment carrying a GUI scheme as one part of a larger response.
/// </summary>
public class GuiSchemeResponsePartModel : ResponseModelPart
{
    /// <summary>
    /// The GUI scheme.
    /// </summary>
    public GuiSchemeModel GuiScheme { get; set; }
}
