/*
 * One autocomplete entry for the client: a key and value pair with selection and show-on-click
 * flags, a category, icon settings, and a command together with the name of a property for its
 * parameter.
 */
namespace TalleRia.Models.ClientContentModels.DxAutocomplete
{
    public class DxAutocompleteItemClientModel
    {
        public string? Key { get; set; }
        public string? Value { get; set; }
        public bool? Selected { get; set; }
        public bool? ShowOnClick { get; set; }

        public string? Category { get; set; }
        public string? Icon { get; set; }
        public string? IconClass { get; set; }
        public string? Command { get; set; }
        public string? CommandParamPropName { get; set; }
        public DxAutocompleteItemClientModel() { }
        /// <summary>
        /// Sets only Key, Value and Selected; every other property stays null, as with the empty
        /// constructor.
        /// </summary>
        public DxAutocompleteItemClientModel(string? key, string? value, bool? selected)
        {
            this.Key = key;
            this.Value = value;
            this.Selected = selected;
        }

    }
}
