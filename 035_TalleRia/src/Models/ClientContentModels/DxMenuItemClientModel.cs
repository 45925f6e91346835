using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// One item of a client menu or context menu; Items holds its submenu.
    /// </summary>
    public class DxMenuItemClientModel
    {
        public bool? BeginGroup { get; set; }

        /// <summary>
        /// Shown text of menu items; the menu's DisplayExpr names this field.
        /// </summary>
        public string Caption { get; set; }

        public string Text { get; set; }

        public bool? CloseMenuOnClick { get; set; }

        public bool? Disabled { get; set; }

        public string Icon { get; set; }

        public string Template { get; set; }

        public string Id { get; set; }

        public string SenderId { get; set; }

        public bool? SubmitView { get; set; }

        public string Tooltip { get; set; }

        public bool CanDrag { get; set; }

        public int DragId { get; set; }

        public string DragRef { get; set; }

        public string Command { get; set; }

        /// <summary>
        /// Argument sent back to the server with the item's command.
        /// </summary>
        public string Arg { get; set; }

        public string ServerEventType { get; set; }

        public bool? Visible { get; set; }

        public bool? Selectable { get; set; }

        public bool? Selected { get; set; }

        public bool? BriritorSelected { get; set; }

        public IDictionary<string, string> SupplementaryAttributes { get; set; }

        public IList<DxMenuItemClientModel> Items { get; set; }
    }
}
