/*
 * Toolbar item that hosts a DevExtreme autocomplete: it fixes the widget name and carries the
 * autocomplete's own settings in Options.
 */
using TalleRia.Models.ClientContentModels.DxAutocomplete;

namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public class ToolbarItemAutoCompleteClientModel : ToolbarItemBaseClientModel
    {
        public override string Widget => "dxAutocomplete";

        public bool? ShowText { get; set; }

        /// <summary>
        /// Client sided DxAutocomplete.
        /// </summary>
        public DxAutocomplete.DxAutoCompleteClientModel Options { get; set; }
    }
}
