using AlfaCore.UIThemes.Models;
using QuanoLix.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore.UIThemes
{
    /// <summary>
    /// Hands the theme's UI items to a widget item for its property grid (the widget designers
    /// call it before reading UIItem_DesignTime).
    /// </summary>
    public static class WidgetItemDesignTimeExtensions
    {
        public static void InitializeDesignTime(this AlfaWidgetItemMappedProperty item, IEnumerable<UIItemQualifiedName> uiItems)
        {
            item.SetUIItemsDesignTime(uiItems.Select(n => Tuple.Create(n.ToString(), n.GroupName, n.ItemName)));
        }
    }
}
