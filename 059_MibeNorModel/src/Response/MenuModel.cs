/*
 * Top-level menu with caption, tooltip, ID, command, icon and a child item list that starts empty.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class MenuModel
    {
        public string Caption { get; set; }
        public string Tooltip { set; get; }
        public string Id { get; set; }
        public string Command { get; set; }
        public string ImageRelPath { set; get; }
        /// <summary>
        /// Nullable, so null is a third state next to true and false.
        /// </summary>
        public bool? AreItemsSelectable { get; set; }
        public string Icon { set; get; }
        public string CustomId { get; set; }
        public IList<MenuItemModel> Items { get; set; } = new List<MenuItemModel>();
    }
}
