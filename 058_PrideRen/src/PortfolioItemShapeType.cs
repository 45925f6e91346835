using QuanoLix;

namespace PrideRen
{
/// <summary>
/// None means an item draws no shape.
/// </summary>
public enum PortfolioItemShapeType
{
  None,
  GeometricShape,
  Icon,
  /// Names that the callers use for GeometricShape and Icon.
  Shape = GeometricShape, VariableShape = GeometricShape, ShapeFromQuery = GeometricShape, Milestone = GeometricShape,
  IconFromQuery = Icon,
  /// A kind of its own (new value): one shape fixed for all items; switches list it beside Milestone
  /// and ShapeFromQuery.
  FixedShape = 3, HardCoded = FixedShape,
  /// No meaning readable from the callers: the default None.
  angle = None,
}
}
