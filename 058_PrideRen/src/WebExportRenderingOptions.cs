using System;

namespace PrideRen
{
  /// <summary>
  /// Flags enum; DisableAll is 0x03, and combining both bits equals it.
  /// </summary>
  [Flags]
  public enum WebExportRenderingOptions
  {
    None = 0x00,
    DisableAdjustingSize = 0x01,
    DisableAnimation = 0x02,
    DisableAll = DisableAdjustingSize | DisableAnimation,
    Disabled = 4,
    /// Names that the callers use for None (render as usual, interactive).
    Native = None, Off = None, Interactive = None, Include = None, Yes = None,
    RenderToView = None,
    /// Names that the callers use for DisableAdjustingSize (render at the fixed export size).
    AsImage = DisableAdjustingSize, WebExportPO = DisableAdjustingSize, Html = DisableAdjustingSize, Responsive = DisableAdjustingSize, Scaled = DisableAdjustingSize,
    IncludeScripts = DisableAdjustingSize,
    /// Names that the callers use for DisableAnimation and DisableAll.
    WebExportDisableAnimations = DisableAnimation, OuterHTML = DisableAnimation, Report = DisableAll,
  }
}
