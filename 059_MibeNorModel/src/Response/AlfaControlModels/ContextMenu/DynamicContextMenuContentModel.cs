#region Using directives

using System.Collections.Generic;

#endregion Using directives

namespace MibeNor.Model.Response.AlfaControlModels.ContextMenu
{
    /// <summary>
    /// Response of the dynamic context menu content retrieval event
    /// </summary>
    public class DynamicContextMenuContentModel : ResponseModelPart
    {
        /// <summary>
        /// The collection of <see cref="ContextMenuItemModel">ContextMenuItemModel</see> objects to be shown in the context menu
        /// </summary>
        public IList<ContextMenuItemModel> Items { get; set; }
    }
}
