/*
 * Byte-backed visibility states; values 2 and 4 to 9 are unnamed.
 */
namespace QuanoLix
{
    #region Visibility

    public enum Visibility : byte
    {
        Visible = 0,
        Hidden = 1,
        Undefined = 3,
        NotTranslatable = 10,
    }

    #endregion
}
