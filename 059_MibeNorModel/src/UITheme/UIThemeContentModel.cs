namespace MibeNor.Model.UITheme;

/// <summary>
/// The theme color information required by the UI
/// </summary>
public class UIThemeContentModel
{
    /// <summary>
    /// URL for the big logo displayed at the left top ribbon
    /// </summary>
    public string? BigLogo { get; set; }

    /// <summary>
    /// URL for the small logo used on mobile devices at the left top ribbon
    /// </summary>
    public string? SmallLogo { get; set; }

    /// <summary>
    /// This color is used mainly for the small icons.
    /// </summary>
    public string? PrimaryColor { get; set; }
    
    /// <summary>
    /// Used when HasDarkMode is true to indicate which modes the theme should use to display the UI
    /// </summary>
    public bool? DarkMode = false;

    /// <summary>
    /// Text color of the products menu, new button, user name and settings button at the left top ribbon
    /// </summary>
    public string? MastheadTextColor { get; set; }

    /// <summary>
    /// Background color of the left top ribbon
    /// </summary>
    public string? MastheadBackgroundColor { get; set; }

    /// <summary>
    /// Border color of the left top ribbon
    /// </summary>
    public string? MastheadBorderColor { get; set; }

    /// <summary>
    /// Background color of the New button on the left top ribbon.
    /// </summary>
    public string? MastheadNewButtonBackgroundColor { get; set; }

    /// <summary>
    /// Text color of the New button on the left top ribbon.
    /// </summary>
    public string? MastheadNewButtonTextColor { get; set; }

    /// <summary>
    /// Background color of items at the left (navigation) panel (with hover state)
    /// </summary>
    public string? PrimaryBackgroundHoverStateColor { get; set; }

    /// <summary>
    /// Text color of the selected (active) item at the left panel.
    /// </summary>
    public string? PrimarySelectedTextColor { get; set; }

    /// <summary>
    /// Background color of the left panel (navigation)
    /// </summary>
    public string? MainNavBackgroundColor { get; set; }

    /// <summary>
    /// Text color of items at the left panel.
    /// </summary>
    public string? MainNavTextColor { get; set; }

    /// <summary>
    /// Border color of the left panel.
    /// </summary>
    public string? MainNavBorderColor { get; set; }

    /// <summary>
    /// Text color of items (with hover state) at the left panel. 
    /// </summary>
    public string? LeftNavHoverTextColor { get; set; }
}
