#region Using directives

using System.Collections.Generic;

#endregion Using directives

namespace MibeNor.Model.Response.AlfaControlModels.ContextMenu
{
    /// <summary>
    /// Well describes, what details can be stored in the context menu items
    /// </summary>
    public class ContextMenuItemModel
    {
        /// <summary>
        /// Determines if separator line must be shown before this item
        /// </summary>
        public bool? ShowSeparatorAbove { get; set; }

        /// <summary>
        /// Specify the icon, which should be shown before the text caption
        /// </summary>
        public IconModel Icon { get; set; }

        /// <summary>
        /// Text caption of the menu item
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// When specified, it identifies the .Net type name of the Briritor server side event to be triggered when the client side user clicks on this context menu item
        /// </summary>
        public string ServerEventTypeName { get; set; }

        /// <summary>
        /// When Disabled, the submenu does not expand and is not clickable
        /// </summary>
        public bool? Disabled { get; set; }

        /// <summary>
        /// Determines whether the item is visible
        /// </summary>
        public bool? Visible { get; set; }

        /// <summary>
        /// Any additional key - value pairs to further qualify ths item.
        /// When ServerEventTypeName is Specified, the values of these attributes are used to reload the data set params
        /// </summary>
        public IDictionary<string, string> SupplementaryAttributes { get; set; }

        /// <summary>
        /// Determines whether this item is selected
        /// </summary>
        public bool? Selected { get; set; }

        /// <summary>
        /// Specify if menu item is selectable
        /// </summary>
        public bool? Selectable { get; set; }

        /// <summary>
        /// Contains the list of the sub items
        /// </summary>
        public IList<ContextMenuItemModel> Items { get; set; }
    }
}
