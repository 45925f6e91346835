/*
 * Immutable record pairing one border side's pixel width with its color string.
 */
namespace MibeNor.Model.Response.AlfaControlModels.ExactStyle
{
  public record BorderStyleModel(float BorderWidthPixels, string Color);
}
