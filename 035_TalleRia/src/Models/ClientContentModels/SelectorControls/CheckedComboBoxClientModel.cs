namespace TalleRia.Models.ClientContentModels.SelectorControls
{
    /// <summary>
    /// A drop-down list to check several items in; Options are passed to the client tag box.
    /// </summary>
    public class CheckedComboBoxClientModel : AlfaControlClientModelBase
    {
        public DxTagBoxClientModel Options { get; set; }
    }
}
