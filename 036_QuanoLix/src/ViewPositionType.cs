/*
 * View placement kinds from 0 to 6, with None as the zero default.
 */
namespace QuanoLix
{
    #region ViewPositionType

    public enum ViewPositionType
    {
        None = 0,
        LeftTop = 1,
        RightTop = 2,
        LeftBottom = 3,
        RightBottom = 4,
        Relative = 5,
        CURRENT = 6,
    }

    #endregion
}
