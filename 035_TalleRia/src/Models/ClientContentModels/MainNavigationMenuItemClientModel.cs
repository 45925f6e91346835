/*
 * Describes one node of a navigation menu: its caption, command, tooltip, icon details, drag data,
 * expansion and selection flags, and child nodes in Items.
 */
using TalleRia.Models.ClientContentModels.DxMenu;


namespace TalleRia.Models.ClientContentModels
{
    public class MainNavigationMenuItemClientModel
    {
        /// <summary>
        /// CSS class names meant for CssClass. The property itself is free text and starts null.
        /// </summary>
        public const string SeparaterCssClass= "separator-item";
        public const string LinkCssClass = "alfa-link";
        public string Id { get; set; }
        public string Caption { get; set; }
        public string Command { get; set; }
        public string Tooltip { get; set; }
        public string Icon { get; set; }
        public string IconColor { get; set; }
        public string IconType { get; set; }
        public string Template { get; set; }
        /// <summary>
        /// Starts null. Each entry is another node of the same type, so menus can nest to any
        /// depth.
        /// </summary>
        public MainNavigationMenuItemClientModel[] Items { get; set; }
        public bool CanDrag { get; set; }
        public int DragId { get; set; }
        public string DragRef { get; set; }
        /// <summary>
        /// contextMenu
        /// </summary>
        public MenuClientModel ContextMenuOptions
        {
            // Initialized to a new MenuClientModel, so it is not null on a new instance unless a
            // caller sets it to null.
            get;
            set;
        } = new MenuClientModel();

        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }
        public string CssClass { get; set; }
    }



}
