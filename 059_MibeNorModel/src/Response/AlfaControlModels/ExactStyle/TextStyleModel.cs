/*
 * Immutable record of text size in pixels, a color string and decoration flags.
 */
using System.Drawing;

namespace MibeNor.Model.Response.AlfaControlModels.ExactStyle
{
  public record TextStyleModel(float FontSizePixels, string Color, FontStyleModel Style);
}
