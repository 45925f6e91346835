namespace TalleRia.Models.ClientContentModels.SelectorControls
{
    /// <summary>
    /// A list to select items in; Options are passed to the client list.
    /// </summary>
    public class ListBoxClientModel : AlfaControlClientModelBase
    {
        public DxListClientModel Options { get; set; }
    }
}
