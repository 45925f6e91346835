namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The values a dataset column's selector offers.
    /// </summary>
    public class SelectorValuesClientResponseModel : ControlDataBaseClientModel
    {
        public SelectorValuesClientModel Content { get; set; }
    }
}
