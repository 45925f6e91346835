/*
 * Byte-backed presence states with gapped values; 3, 4, 6 and 7 are unnamed.
 */
namespace QuanoLix
{
    #region PropPresence

    public enum PropPresence : byte
    {
        Always = 0,
        Desirable = 1,
        None = 2,
        Visible = 5,
        NotPresent = 8,
    }

    #endregion
}
