/*
 * Show styles start at 1, so zero, the default value, names no member.
 */
namespace QuanoLix
{
    #region ViewShowStyle

    public enum ViewShowStyle
    {
        Default = 1,
        Design = 2,
        Table = 3,
        Modal = 4,
    }

    #endregion
}
