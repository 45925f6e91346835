/*
 * Supplies UI style attributes: the full list of defaults, or a single one.
 */
using AlfaCore.UIThemes.Models;
using System.Collections.Generic;

namespace AlfaCore.UIThemes
{
    public interface IUIThemeModelFactory
    {
        List<UIStyleAttribute> GetDefaultStyleAttributes();
        UIStyleAttribute GetStyleAttribute();
    }
}
