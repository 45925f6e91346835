namespace TalleRia.Models.ClientContentModels.ExplorerTree
{
    /// <summary>
    /// Items of a dynamic context menu, loaded on demand for the explorer control named by Sender.
    /// </summary>
    public class ExplorerConextMenuContentResponseClientModel : ControlDataBaseClientModel
    {
        public DxMenuItemClientModel[] Content { get; set; }
    }
}
