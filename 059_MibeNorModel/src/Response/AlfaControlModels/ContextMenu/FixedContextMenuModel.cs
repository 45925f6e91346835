#region Using directives

using System.Collections.Generic;

#endregion Using directives

namespace MibeNor.Model.Response.AlfaControlModels.ContextMenu
{
    /// <summary>
    /// Describes the fixed context menu details
    /// </summary>
    public class FixedContextMenuModel : ContextMenuModel
    {
        /// <summary>
        /// Collection of <see cref="ContextMenuItemModel">ContextMenuItemModel</see> items shown in the context menu
        /// </summary>
        public IList<ContextMenuItemModel> Items { get; set; }
    }
}
