using System;

namespace TalleRia.Models.ClientContentModels
{
    // Ein Item in einem Dropdownmenü
    public class MastheadMenuItemClientModel
    {
        // ID für Servereventaufruf
        public string? id { get; set; }
        /// <summary>
        /// Items nest through items, so submenus can be any depth.
        /// </summary>
        public string? caption { get; set; }
        public string? tooltip { get; set; }

        // Array von Unter-Items
        public MastheadMenuItemClientModel[]? items { get; set; }
    }
}
