namespace MibeNor.Model.Response.AlfaControlModels.ContextMenu
{
    /// <summary>
    /// Extends the ContextMenuModel class with the dynamic menu specific members
    /// </summary>
    public class DynamicContextMenuModel : ContextMenuModel
    {
        /// <summary>
        /// Name of the event sent by the client to retrieve the context menu content
        /// </summary>
        public string GetMenuItemsServerEventName { get; set; }
    }
}
