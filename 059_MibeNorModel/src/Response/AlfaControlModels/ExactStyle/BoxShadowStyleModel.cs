/*
 * Immutable record of shadow offsets, blur and spread in pixels, plus color.
 */
namespace MibeNor.Model.Response.AlfaControlModels.ExactStyle
{
  public record BoxShadowStyleModel(float XOffsetPixels, float YOffsetPixels, float BlurRadiusPixels, float SpreadPixels, string Color);
}
