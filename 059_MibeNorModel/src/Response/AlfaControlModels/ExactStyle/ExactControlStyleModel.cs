/*
 * Mutable set of exact pixel-based style values for a control: four separately settable border
 * sides, corner radius, line height, text style, background, shadow, padding, margin and
 * alignment. Each property holds its type's default until assigned, so readers must allow for
 * unset parts.
 */
namespace MibeNor.Model.Response.AlfaControlModels.ExactStyle
{
  public class ExactControlStyleModel
  {
    #region properties
    public BorderStyleModel BorderTop { get; set; }

    public BorderStyleModel BorderLeft { get; set; }

    public BorderStyleModel BorderRight { get; set; }

    public BorderStyleModel BorderBottom { get; set; }

    public float BorderRadiusPixels { get; set; }

    public float LineHeightPixels { get; set; }

    public TextStyleModel TextStyle { get; set; }

    public string BackgroundColor { get; set; }

    public BoxShadowStyleModel BoxShadow { get; set; }

    public BoxPaddingStyleModel Padding { get; set; }

    public BoxPaddingStyleModel Margin { get; set; }

    public HorizontalAlignmentStyle HorizontalAlignment { get; set; }

    public VerticalAlignmentStyle VerticalAlignment { get; set; }
    #endregion
  }
}
