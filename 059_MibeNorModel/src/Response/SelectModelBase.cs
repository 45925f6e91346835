/*
 * Selectable items and the base for list-style controls: Items starts as an empty list, and each
 * item has caption, value, hint and a selected flag; a subclass adds an icon path.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class SelectItemModel
    {
        public string Caption { get; set; }

        /// <summary>
        /// Nothing here limits how many items are selected.
        /// </summary>
        public bool Selected { get; set; }

        public string Value { get; set; }

        public string Hint { get; set; }
    }

    public class SelectItemWithIconModel : SelectItemModel
    {
        public string IconRelPath { get; set; }

    }

    public class SelectModelBase : AlfaControlModelBase
    {
        public IList<SelectItemModel> Items { get; set; } = new List<SelectItemModel>();

        public string ValueChangedEventName { get; set; }
    }
}
