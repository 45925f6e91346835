/*
 * Describes a masthead combo box and its items; each item has caption, value, icon, badge and a
 * selection flag.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class MastheadComboBox : MastheadItemBase
    {
        public string Caption { get; set; }
        public string Icon { get; set; }
        public bool DisplayAsButton { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add items without creating one.
        /// </summary>
        public List<MastheadComboBoxItem> Items { get; set; } = new List<MastheadComboBoxItem>();
        /// <summary>
        /// The arrow icon is shown unless turned off.
        /// </summary>
        public bool ShowArrowIcon { get; set; } = true;
        public string Class { get; set; }
        public string CustomId { get; set; }
        public string Id { get; set; }
        public string Placeholder { get; set; }
        public string NoDataText { get; set; }
    }

    public class MastheadComboBoxItem
    {
        public string Caption { get; set; }
        public string Value { get; set; }
        public string Icon { get; set; }
        public string Badge { get; set; }
        /// <summary>
        /// Each item holds its own flag; nothing here keeps only one item selected.
        /// </summary>
        public bool Selected { get; set; }
    }
}
