/*
 * Response part carrying menu item states for a toolbar, tied to its parent view by id.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels
{
    public class ConenteAreaToolbarStateModel : ResponseModelPart
    {
        public IList<MenuItemStateModel> MenuState { get; set; }

        public string ParentViewId { get; set; }
    }
}
