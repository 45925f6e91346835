/*
 * List chooser editor of type "select", the same string the in-place field chooser uses. It holds
 * items, selected indices, and flags for custom values and multiselect.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public class PropertyGridItemChooserModel : PropertyGridInlineEditorModel
    {
        public override string EditorType => "select";
        public IList<string> Items { get; set; }

        public IList<int> SelectedIndices { get; set; }

        public bool? AllowCustomValue { get; set; }

        public bool IsMultiselect { get; set; }
    }
}
