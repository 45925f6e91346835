using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public class PropertyGridPropertyItemBase
    {
        public string Id { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public bool? IsEditable { get; set; }

        public bool? IsReadOnly { get; set; }

        public bool? IsExpanded { get; set; }

        public bool? IsCategory { get; set; }

        public IList<PropertyGridPropertyItemBase> Items { get; set; }

        /// <summary>
        /// Typed as the abstract base; any concrete inline editor fits here.
        /// </summary>
        public PropertyGridInlineEditorModel InlineEditor { get; set; }

        /// <summary>
        /// Represent level of deepness of the item.
        /// Root items are level 0, their subitems are level 1 and their children are level 2.
        /// </summary>
        public int Level { get; set; } = -1;
    }
}
