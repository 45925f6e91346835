/*
 * Tracks how views are being composed. The positioning mode starts as Absolute, and a stack
 * remembers earlier modes so a nested section can switch modes and later restore the outer one.
 * The class also holds shared CSS class names and exposes the client media model.
 */
using TalleRia.Models;
using System.Collections.Generic;
using MibeNor.Model.Response;

namespace TalleRia.Support
{
  public class ViewCompositionState
  {
    public const string PanelCssClass = "panel_control";
    public const string TabContentCssClass = "tab_content";
    /// <summary>
    /// Panel css class that includes paddings.
    /// </summary>
    public const string HorPaddedPanelCssClass = "hpp";
    public const string CAPageItemHeightElementMarkerClass = "_capihemc";

    private readonly MediaInfoAccessor _mediaInfoAccessor;
    /// <summary>
    /// Each entry is the mode that was active before a SetNewMode call.
    /// </summary>
    private readonly Stack<ElementsPositioningTypes> _modesHistory = new Stack<ElementsPositioningTypes>();

    public ElementsPositioningTypes PositioningMode { get; set; } = ElementsPositioningTypes.Absolute;

    public ViewCompositionState(MediaInfoAccessor mediaInfoAccessor)
    {
      _mediaInfoAccessor = mediaInfoAccessor;
    }

    /// <summary>
    /// Every call must be paired with exactly one RestorePreviousMode. For example, Absolute, then
    /// SetNewMode(Relative), then Restore gives back Absolute.
    /// </summary>
    public void SetNewMode(ElementsPositioningTypes newMode)
    {
      _modesHistory.Push(this.PositioningMode);
      this.PositioningMode = newMode;
    }

    public void RestorePreviousMode()
    {
      // Calling this more times than SetNewMode empties the stack, and Pop then throws
      // InvalidOperationException.
      this.PositioningMode = _modesHistory.Pop();
    }

    public string PanelClassName { get; set; }

    /// <summary>
    /// This is read through the accessor on each access, so a Value assigned later is still seen.
    /// </summary>
    public MibeNor.Model.Request.ClientMediaModel ClientMedia => _mediaInfoAccessor.Value;
  }
}
