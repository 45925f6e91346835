/*
 * Shape of a diagram active area, with None (0) as the default.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public enum DiagramActiveAreaType
    {
        None = 0,
        Circle = 1,
        Rectangle = 2,
        Polygon = 3,
        SvgShape = 4
    }
}
