/*
 * Menu item model that extends the item state with caption, command, icon settings, drag data,
 * expansion and selection flags, nested child items and its own context menu.
 */
using System.Collections.Generic;
using System.Drawing;

namespace MibeNor.Model.Response
{
    public class MenuItemModel : MenuItemStateModel
    {
        public string Caption { set; get; }
        public string Tooltip { set; get; }
        public string Command { set; get; }
        public bool IsSeparator { get; set; }
        public bool IsSubmit { get; set; }
        public string OwnerId { get; set; }
        public string Icon { set; get; }
        /// <summary>
        /// Nullable System.Drawing color, null by default.
        /// </summary>
        public Color? IconColor { set; get; }
        public string IconType { set; get; }
        public bool IsIconAfterCaption { get; set; }
        public bool? ShouldSupportSVG { get; set; }
        public string EventType { set; get; }
        public bool HasContextMenu { set; get; }
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string Argument { get; set; } = string.Empty;
        public bool CanDrag { set; get; }
        public int DragId { set; get; } // Id for drag and drop.
        public string DragRef { set; get; }
        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }
        public IList<MenuItemModel> Items { get; set; } = new List<MenuItemModel>();
        /// <summary>
        /// A public field, not a property, holding a new empty MenuModel for each item.
        /// </summary>
        public MenuModel ContextMenu = new MenuModel();
    }
}
