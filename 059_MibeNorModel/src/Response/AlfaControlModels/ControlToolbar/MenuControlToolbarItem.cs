#region Using directives


#endregion  Using directives

namespace MibeNor.Model.Response.AlfaControlModels.ControlToolbar
{
    /// <summary>
    /// Represents the menu item for the control's toolbar
    /// </summary>
    public class MenuControlToolbarItem : ControlToolbarItemBase
    {
        /// <summary>
        /// A model of the menu item
        /// </summary>
        public MenuItemModel MenuItem { get; set; }
    }
}
