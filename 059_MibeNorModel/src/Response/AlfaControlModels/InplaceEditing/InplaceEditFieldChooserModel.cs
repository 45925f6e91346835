/*
 * Chooser in-place editor that reports editor type "select". It lists items with optional hints
 * and records the selected items by index.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.InplaceEditing
{
    public class InplaceEditFieldChooserModel : InplaceEditFieldEditorModel
    {
        public const string IndexToItemIdOffsetDataPropertyName = "indexToItemIdOffset";

        public const int IndexToItemIdOffset = 1;

        public override string EditorType => "select";

        public IList<string> Items { get; set; }

        public IList<int> SelectedIndices { get; set; }

        /// <summary>
        /// Nullable, so an unset value differs from an explicit false.
        /// </summary>
        public bool? AllowCustomValue { get; set; }

        public bool IsMultiselect { get; set; }

        //hints for ComboBox items represented as tooltips
        public IList<string> Hints { get; set; }
    }
}
