using System;

namespace TalleRia.Models.ClientContentModels
{
    // Kann ein Dropdownmenü sein
    public class MastheadMenuClientModel : MastheadElementBaseClientModel
    {
        // ID für Servereventaufruf
        public string? id { get; set; }
        /// <summary>
        /// Caption, tooltip and icon are optional display values.
        /// </summary>
        public string? caption { get; set; }
        public string? tooltip { get; set; }
        public string? icon { get; set; }

        // Array von Items
        public MastheadMenuItemClientModel[]? items { get; set; }
    }
}
