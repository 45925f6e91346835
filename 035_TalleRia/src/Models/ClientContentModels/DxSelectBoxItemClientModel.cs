/*
 * Describes one select-box entry: a key and value with selection state, plus optional display
 * details (category and icons), a command, and the name of the property that supplies that
 * command's parameter.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class DxSelectBoxItemClientModel
    {
        public string? Key { get; set; }
        public string? Value { get; set; }
        public bool? Selected { get; set; }
        public bool? ShowOnClick { get; set; }

        public string? Category { get; set; }
        public string? Icon { get; set; }
        public string? IconClass { get; set; }

        public string? Command { get; set; }

        public string? CommandParamPropName  { get; set; }

        /// <summary>
        /// Sets only key, value and selection; every other property stays null.
        /// </summary>
        public DxSelectBoxItemClientModel(string? key, string? value, bool? selected)
        {
            Key = key;
            Value = value;
            Selected = selected;
        }

        /// <summary>
        /// Leaves every property null, for callers that fill the properties one by one.
        /// </summary>
        public DxSelectBoxItemClientModel() { }
    }
}
