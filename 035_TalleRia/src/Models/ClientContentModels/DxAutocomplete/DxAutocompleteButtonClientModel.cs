/*
 * Describes one button of the autocomplete editor as plain settable properties. Location starts as
 * the After constant, and Options carries the nested button settings.
 */
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels.DxAutocomplete
{
    public class DxAutocompleteButtonClientModel
    {
        public const string SelectBoxButtonLocation_Before = "before";
        public const string SelectBoxButtonLocation_After = "after";

        public string Name { get; set; }
        public string Height { get; set; }
        /// <summary>
        /// The string type accepts any text, so nothing here limits Location to the two constants.
        /// </summary>
        public string Location { get; set; } = SelectBoxButtonLocation_After;
        public string Width { get; set; }
        public int? TabIndex { get; set; }
        public DxButtonClientModel Options { get; set; }
        public IDictionary<string, string> ElementAttr { get; set; }
    }
}
