/*
 * View data modes numbered 0 to 2, with Reload as the default.
 */
namespace QuanoLix
{
    #region ViewDataMode
    public enum ViewDataMode
    {
        Reload = 0,
        Refresh = 1,
        Repaint = 2
    };
    #endregion
}
