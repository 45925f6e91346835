/*
 * Horizontal alignment choices, with None as the zero default.
 */
namespace MibeNor.Model.Response.AlfaControlModels.ExactStyle
{
    public enum HorizontalAlignmentStyle
    {
        None = 0,
        Left = 1,
        Center = 2,
        Right = 3
    }
}
