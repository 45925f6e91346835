/*
 * Byte-backed text directions; values jump from 3 to 6, then to 16 for Mixed, leaving the gaps
 * unnamed.
 */
namespace QuanoLix
{
    #region TextOrientation

    public enum TextOrientation : byte
    {
        LeftToRight = 0,
        TopToBottom = 1,
        RightToLeft = 2,
        BottomToTop = 3,
        RotatedByAngle90 = 6,
        RotatedByAngle270 = 7,
        Mixed = 16,
    }

    #endregion
}
