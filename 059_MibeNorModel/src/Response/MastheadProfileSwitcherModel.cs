/*
 * Masthead item for switching profiles: a caption, a placeholder defaulting to Select, a custom ID
 * and a list of selectable profile items.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class MastheadProfileSwitcherModel : MastheadItemBase
    {
        public string Caption { get; set; }
        public string Placeholder { get; set; } = "Select";

        public string CustomId { get; set; }

        /// <summary>
        /// A public field, not a property, initialized to an empty list.
        /// </summary>
        public List<MastheadProfileSwitcherItem> Items = new List<MastheadProfileSwitcherItem>();
    }

    public class MastheadProfileSwitcherItem
    {
        public string Id { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public bool Selected { set; get; }
        public string Icon { get; set; }
        public string KbShortcutKey { get; set; }
    }
}
