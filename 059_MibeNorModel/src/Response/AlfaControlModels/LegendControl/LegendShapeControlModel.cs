/*
 * Control model tagged "Shapes" for a legend entry: a shape kind, its background and fill colors,
 * and a caption.
 */
using System;
namespace MibeNor.Model.Response.AlfaControlModels.LegendControl;

public class LegendShapeControlModel : AlfaControlModelBase
{
  public LegendShapeControlModel()
  {
    ControlModelType = "Shapes";
  }
  public String ShapeBackground { get; set; }

  public String ShapeFillColor { set; get; }

  public String TextToShow { get; set; }

  /// <summary>
  /// Nullable, so null means no shape was set, which differs from the explicit None value 0.
  /// </summary>
  public LegendShapes? Shape { get; set; }

  public enum LegendShapes
  {
    None = 0,

    Rectangle = 1,

    Triangle = 2,

    Circle = 3,

    Diamond = 4,

    FlippedTriangle = 5,

    Icon = 6

  }
};
