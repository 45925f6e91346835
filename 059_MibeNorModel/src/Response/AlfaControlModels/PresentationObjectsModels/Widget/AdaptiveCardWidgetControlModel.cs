/*
 * Control model tagged "AdaptiveCardWidget" that holds the card content, named maps of colors,
 * font sizes and font weights, an optional navigation event name, interactivity settings and a
 * title.
 */
using System.Collections.Generic;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;

namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget
{
  public class AdaptiveCardWidgetControlModel : PresentationObjectModel
  {
    #region constructors
    public AdaptiveCardWidgetControlModel(string relativeUrlMarker)
    {
      ControlModelType = "AdaptiveCardWidget";
      RelativeUrlMarker = relativeUrlMarker;
    }
    #endregion

    #region properties

    public string? Content { get; set; }

    public IDictionary<string, string> Colors { get; set; }

    public IDictionary<string, double> FontSizes { get; set; }

    public IDictionary<string, int> FontWeights { get; set; }

    public string? NavigateToItemServerEventName { get; set; }

    /// <summary>
    /// Nullable, so null means unset, which differs from false.
    /// </summary>
    public bool? WholeControlIsInteractive { get; set; }

    public string[]? InteractiveRegionsIDs { get; set; }

    public string? Title { get; set; }

    /// <summary>
    /// Get-only, so the marker given to the constructor stays fixed for the object's lifetime.
    /// </summary>
    public string RelativeUrlMarker { get; }

    #endregion
  }
}
