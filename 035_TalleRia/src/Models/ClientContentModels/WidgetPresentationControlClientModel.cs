/*
 * Client model for a widget presentation control: it exposes CSS class names for an SVG selector,
 * four corner markers and interactive elements, their selectors, and the server event name for
 * item navigation.
 */
namespace TalleRia.Models.ClientContentModels;

public class WidgetPresentationControlClientModel : AlfaControlClientModelBase
{
    public const string SvgSelectorClass = "svg_selector";
    public const string TopLeftMarkerClass = "mark_top_left";
    public const string TopRightMarkerClass = "mark_top_right";
    public const string BottomLeftMarkerClass = "mark_bottom_left";
    public const string BottomRightMarkerClass = "mark_bottom_right";
    public const string InteractiveElementClass = "widget_active";

    /// <summary>
    /// Each selector prefixes a dot to its class constant, so TopLeftMarkerSelector yields
    /// ".mark_top_left" and renaming a constant changes both.
    /// </summary>
    public string CssSelectorForSvgSelector => $".{SvgSelectorClass}";
    public string TopLeftMarkerSelector => $".{TopLeftMarkerClass}";
    public string TopRightMarkerSelector => $".{TopRightMarkerClass}";
    public string BottomLeftMarkerSelector => $".{BottomLeftMarkerClass}";
    public string BottomRightMarkerSelector => $".{BottomRightMarkerClass}";
    public string InteractiveElementSelector => $".{InteractiveElementClass}";

    public string NavigateToItemServerEventName { get; set; }
}
