/*
 * Values reported by ISubTree.SubTreeType; None is the first member and the zero default.
 */
namespace AlfaDesign
{
    public enum SubTreeType
    {
        None,
        ResourceBundle,
        GlobalFilter,
        UITheme
    }
}
