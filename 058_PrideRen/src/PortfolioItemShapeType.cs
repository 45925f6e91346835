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
  Icon
}
}
