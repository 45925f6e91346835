/*
 * Colour schemes of a theme; Light is zero and so the default.
 */
using QuanoLix;

namespace AlfaCore.UIThemes.Models
{
    public enum UIThemeType
    {
        Light = 0,
        Dark = 1
    }
}
