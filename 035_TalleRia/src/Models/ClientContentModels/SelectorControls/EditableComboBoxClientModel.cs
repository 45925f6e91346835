namespace TalleRia.Models.ClientContentModels.SelectorControls
{
    /// <summary>
    /// A drop-down list that also takes a typed value; Options are passed to the client select box.
    /// </summary>
    public class EditableComboBoxClientModel : AlfaControlClientModelBase
    {
        public DxSelectBoxClientModel Options { get; set; }
    }
}
