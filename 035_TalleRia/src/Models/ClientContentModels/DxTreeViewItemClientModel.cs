/*
 * Describes one tree view node. Nodes nest through an Items list of the same type, while ParentId
 * gives a second, flat way to link a node to its parent. All fields are nullable.
 */
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    public class DxTreeViewItemClientModel
    {
        //https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeView/Configuration/items/

        public bool? Disabled { get; set; }
        public bool? Expanded { get; set; }
        public bool? HasItems { get; set; }
        public string? Html { get; set; }
        public string? Icon { get; set; }
        public string? Id { get; set; }

        /// <summary>
        /// Null means no child list was given; HasItems is a separate flag and is not derived from
        /// this list.
        /// </summary>
        public IList<DxTreeViewItemClientModel>? Items { get; set; }

        public string? ParentId { get; set; }
        public bool? Selected { get; set; }
        public string? Template { get; set; }
        public string? Text { get; set; }
        public bool? Visible { get; set; }
    }
}
