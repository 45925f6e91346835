/*
 * Corner, centre and relative positions, with LeftTop (0) as the default.
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public enum PositionType
    {
        LeftTop = 0,
        RightTop = 1,
        LeftBottom = 2,
        RightBottom = 3,
        Relative = 4,
        TopCenter = 5,
        BottomCenter = 6
    }
}
