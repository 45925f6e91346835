/*
 * Byte-backed vertical alignment; Unknown is 4, leaving 3 unnamed.
 */
namespace QuanoLix
{
    #region VerAlignment

    public enum VerAlignment : byte
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Unknown = 4,
    }

    #endregion
}
