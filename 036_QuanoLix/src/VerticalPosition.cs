/*
 * Byte-backed vertical positions numbered 0 to 2, with Top as the default.
 */
namespace QuanoLix
{
    #region VerticalPosition

    public enum VerticalPosition : byte
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
    }

    #endregion
}
