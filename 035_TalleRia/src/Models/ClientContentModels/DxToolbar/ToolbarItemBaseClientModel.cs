/*
 * Shared base for toolbar items. It defines where an item sits and whether it moves into the
 * overflow menu, and each subclass reports its widget name through Widget.
 */
namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public abstract class ToolbarItemBaseClientModel
    {
        /// <summary>
        /// The left and right placements map to "before" and "after" rather than to "left" and
        /// "right".
        /// </summary>
        public const string Location_Left = "before";
        public const string Location_Center = "center";
        public const string Location_Right = "after";
        public const string LocateInMenu_Never = "never";
        public const string LocateInMenu_Auto = "auto";
        public const string LocateInMenu_Always = "always";
        public const string Toolbar_Top = "top";
        public const string Toolbar_Bottom = "bottom";

        /// <summary>
        /// Each subclass supplies this. The HTML item returns null and the autocomplete item
        /// returns "dxAutocomplete".
        /// </summary>
        public abstract string Widget { get; }

        public bool? Disabled { get; set; }

        public string CssClass { get; set; }

        /// <summary>
        /// A new item starts on the left ("before") and is never moved into the menu. Toolbar has
        /// no default and stays null.
        /// </summary>
        public string Location { get; set; } = ToolbarItemBaseClientModel.Location_Left;

        public string LocateInMenu { get; set; } = ToolbarItemBaseClientModel.LocateInMenu_Never;

        public bool? Visible { get; set; }

        public string Toolbar { get; set; }

        public string Name { get; set; }

        public string BreadcrumbDivId { get; set; }

        public string PageId { get; set; }
    }
}
