/*
 * Immutable record of four pixel insets, used for both padding and margin.
 */
namespace MibeNor.Model.Response.AlfaControlModels.ExactStyle
{
  public record BoxPaddingStyleModel(float TopPixels, float BottomPixels, float LeftPixels, float RightPixels);
}
