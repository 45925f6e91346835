/*
 * Extends the autocomplete item model with three string fields, Id, State and Class, all null
 * until set.
 */
using TalleRia.Models.ClientContentModels.DxAutocomplete;


namespace TalleRia.Models.ClientContentModels
{
    public class DxSearchBoxItemClientModel : DxAutocompleteItemClientModel
    {
        public string Id { get; set; }   
        public string State
        {
            get;
            set;
        }
        public string Class { get; set; }
    }


}
