namespace TalleRia.Models.ClientContentModels.SelectorControls
{
    /// <summary>
    /// A list to check several items in; Options are passed to the client list.
    /// </summary>
    public class CheckedListBoxClientModel : AlfaControlClientModelBase
    {
        public DxListClientModel Options { get; set; }
    }
}
