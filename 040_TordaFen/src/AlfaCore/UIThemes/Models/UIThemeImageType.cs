/*
 * Image formats for a theme; JPG and JPEG are separate members.
 */
namespace AlfaCore.UIThemes.Models
{
    public enum UIThemeImageType
    {
        SVG = 0,
        JPG = 1,
        PNG = 2,
        JPEG = 3
    }
}
