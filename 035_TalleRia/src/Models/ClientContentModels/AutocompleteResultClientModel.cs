using DevExtreme.AspNet.Data.ResponseModel;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The items an autocomplete loads, as the DevExtreme data source reads them.
    /// </summary>
    public class AutocompleteResultClientModel : ControlDataBaseClientModel
    {
        public LoadResult Content { get; set; }
    }
}
