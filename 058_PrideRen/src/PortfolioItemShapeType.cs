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
  /// A kind of its own (new value): one shape fixed for all items; switches list it beside Milestone
  /// and ShapeFromQuery.
  FixedShape = 3,
}
}
