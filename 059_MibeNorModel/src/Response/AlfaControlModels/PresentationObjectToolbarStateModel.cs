/*
 * Response part carrying menu item states for a presentation object's toolbar, addressed by view,
 * object and toolbar ids.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels
{
    public class PresentationObjectToolbarStateModel : ResponseModelPart
    {
        public IList<MenuItemStateModel> MenuState { get; set; }

        public string ParentViewId { get; set; }
        public string PresentationObjectId { get; set; }
        public string PresentationToolbarId { get; set; }
    }
}
