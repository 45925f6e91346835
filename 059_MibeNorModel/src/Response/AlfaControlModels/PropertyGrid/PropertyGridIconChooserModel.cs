/*
 * Property grid editor of type "icon-select", holding a list of icons and a nullable selected
 * index.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public class PropertyGridIconChooserModel : PropertyGridInlineEditorModel
    {
        public override string EditorType => "icon-select";

        public IList<PropertyGridIconPropertyValue> Items { get; set; }

        public int? SelectedIndex { get; set; }
    }
}
