/*
 * A style creates its own UI style attribute.
 */
namespace AlfaCore.UIThemes
{
    public interface IStyle
    {
        Models.UIStyleAttribute Create();
    }
}
