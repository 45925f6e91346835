/*
 * Describes a masthead menu shown as a combo box; its items carry caption, value, icon, badge,
 * selection flag and a keyboard shortcut key.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// MasterHead  Menus  Which display the list of menu items Menus as ComboBox
    /// </summary>
    public class MastheadComboBoxButtonModel : MastheadItemBase
    {
        public string Caption { get; set; }
        public string Icon { get; set; }
        public bool DisplayAsButton { get; set; }
        /// <summary>
        /// An empty list from the start, so it is null only if the setter assigns null.
        /// </summary>
        public List<MastheadComboBoxButtonItem> Items { get; set; } = new List<MastheadComboBoxButtonItem>();
        /// <summary>
        /// Defaults to showing the arrow icon.
        /// </summary>
        public bool ShowArrowIcon { get; set; } = true;
        public string Class { get; set; }

        public string CustomId { get; set; }
        public string Id { get; set; }

    }

    /// <summary>
    /// Masterhead ComboBox Items
    /// </summary>
    /// <seealso cref="MibeNor.Model.Response.AlfaControlModels.MastheadComboBoxItemModel" />
    public class MastheadComboBoxButtonItem
    {
        public string Caption { get; set; }
        public string Value { get; set; }
        public string Icon { get; set; }
        public string Badge { get; set; }
        /// <summary>
        /// Each item holds its own flag; nothing here keeps only one item selected.
        /// </summary>
        public bool Selected { get; set; }
        /// <summary>
        /// Has no default, so it is null unless set.
        /// </summary>
        public string KbShortcutKey { get; set; }
    }

}
