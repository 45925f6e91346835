namespace TalleRia.Models.ClientContentModels.SelectorControls
{
    /// <summary>
    /// A group of radio buttons: its items and the key of the chosen one.
    /// </summary>
    public class RadioButtonGroupClientModel : AlfaControlClientModelBase
    {
        public IList<DxListItemClientModel> Items { get; set; }

        public string? Value { get; set; }

        public string? ValueChangedEventName { get; set; }
    }
}
