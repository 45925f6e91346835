/*
 * Visibility comparison kinds numbered from 1, so the default 0 is neither kind.
 */
namespace QuanoLix
{
    public enum AlfaVisibilityOperation : int
    {
        Equal = 1,
        NotEqual = 2
    }
}
