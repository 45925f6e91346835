/*
 * Vertical alignment where NotSet is zero, so default(VerticalAlign) means unset.
 */
namespace QuanoLix
{
    #region VerticalAlign

    public enum VerticalAlign
    {
        NotSet = 0,
        Top = 1,
        Middle = 2,
        Bottom = 3
    }

    #endregion
}
