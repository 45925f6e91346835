/*
 * Bit flags for web export; DisableAll combines both bits into 3, and None is 0.
 */
using System;

namespace PrideRen
{
  [Flags]
  public enum WebExportRenderingOptions
  {
    None = 0x00,
    DisableAdjustingSize = 0x01,
    DisableAnimation = 0x02,
    DisableAll = DisableAdjustingSize | DisableAnimation,
  }
}
