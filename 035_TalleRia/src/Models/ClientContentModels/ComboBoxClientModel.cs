namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A drop-down list to choose one item from; Options are passed to the client select box.
    /// </summary>
    public class ComboBoxClientModel : AlfaControlClientModelBase
    {
        public DxSelectBoxClientModel Options { get; set; }
    }
}
